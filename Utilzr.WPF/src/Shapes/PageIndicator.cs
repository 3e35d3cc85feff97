/*
 * Draws a horizontal row of round page markers, one per page, and turns clicks into page-index
 * commands. Each marker sits centred in a square cell of SpacePerIndicator pixels, so rendering,
 * the DefiningGeometry bounds and the click mapping all rely on that one width. A change of
 * SelectedPageIndex records the previous index and builds two radius animation clocks, which
 * OnRender uses to grow the selected dot and shrink the previous one. A click only passes the
 * index to Command; nothing in this class changes SelectedPageIndex on a click.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Utilzr.WPF.Shapes
{
    public class PageIndicator : Shape
    {
        // Commands
        public ICommand Command
        {
            get => (ICommand)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }


        // Layout
        public int PageCount
        {
            get => (int)GetValue(PageCountProperty);
            set => SetValue(PageCountProperty, value);
        }

        public int SelectedPageIndex
        {
            get => (int)GetValue(SelectedPageIndexProperty);
            set => SetValue(SelectedPageIndexProperty, value);
        }

        public int IndicatorSize
        {
            get => (int)GetValue(IndicatorSizeProperty);
            set => SetValue(IndicatorSizeProperty, value);
        }

        public int IndicatorBorderSize
        {
            get => (int)GetValue(IndicatorBorderSizeProperty);
            set => SetValue(IndicatorBorderSizeProperty, value);
        }

        public int IndicatorPadding
        {
            get => (int)GetValue(IndicatorPaddingProperty);
            set => SetValue(IndicatorPaddingProperty, value);
        }

        public Brush IndicatorBackground
        {
            get => (Brush)GetValue(IndicatorBackgroundProperty);
            set => SetValue(IndicatorBackgroundProperty, value);
        }

        public Brush IndicatorBorderBackground
        {
            get => (Brush)GetValue(IndicatorBorderBackgroundProperty);
            set => SetValue(IndicatorBorderBackgroundProperty, value);
        }

        public Brush IndicatorSelectedBackground
        {
            get => (Brush)GetValue(IndicatorSelectedBackgroundProperty);
            set => SetValue(IndicatorSelectedBackgroundProperty, value);
        }

        public int AnimationDurationMs
        {
            get => (int)GetValue(AnimationDurationMsProperty);
            set => SetValue(AnimationDurationMsProperty, value);
        }


        /// <summary>
        /// Command receives the clicked page index as its parameter for both CanExecute and
        /// Execute.
        /// </summary>
        public static readonly DependencyProperty CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(PageIndicator), new PropertyMetadata(null));
        /// <summary>
        /// Values that change the size (count, size, border, padding) go through
        /// UpdateIndicatorAndLayout to remeasure, while brushes only repaint through
        /// UpdateIndicator.
        /// </summary>
        public static readonly DependencyProperty PageCountProperty = DependencyProperty.Register("PageCount", typeof(int), typeof(PageIndicator), new PropertyMetadata(1, UpdateIndicatorAndLayout));
        public static readonly DependencyProperty SelectedPageIndexProperty = DependencyProperty.Register("SelectedPageIndex", typeof(int), typeof(PageIndicator), new UIPropertyMetadata(0, UpdateIndicatorIndex));
        public static readonly DependencyProperty IndicatorSizeProperty = DependencyProperty.Register("IndicatorSize", typeof(int), typeof(PageIndicator), new PropertyMetadata(16, UpdateIndicatorAndLayout));
        public static readonly DependencyProperty IndicatorBorderSizeProperty = DependencyProperty.Register("IndicatorBorderSize", typeof(int), typeof(PageIndicator), new PropertyMetadata(0, UpdateIndicatorAndLayout));
        public static readonly DependencyProperty IndicatorPaddingProperty = DependencyProperty.Register("IndicatorPadding", typeof(int), typeof(PageIndicator), new PropertyMetadata(8, UpdateIndicatorAndLayout));
        public static readonly DependencyProperty IndicatorBackgroundProperty = DependencyProperty.Register("IndicatorBackground", typeof(Brush), typeof(PageIndicator), new PropertyMetadata(new SolidColorBrush(System.Windows.Media.Colors.DarkGray), UpdateIndicator));
        public static readonly DependencyProperty IndicatorBorderBackgroundProperty = DependencyProperty.Register("IndicatorBorderBackground", typeof(Brush), typeof(PageIndicator), new PropertyMetadata(new SolidColorBrush(System.Windows.Media.Colors.DarkGray), UpdateIndicator));
        public static readonly DependencyProperty IndicatorSelectedBackgroundProperty = DependencyProperty.Register("IndicatorSelectedBackground", typeof(Brush), typeof(PageIndicator), new PropertyMetadata(new SolidColorBrush(System.Windows.Media.Colors.Gray), UpdateIndicator));
        /// <summary>
        /// Has no callback, so a new value is first used at the next selection change and in
        /// OnRender; a value below 1 turns the animation off and the previous dot is not redrawn.
        /// </summary>
        public static readonly DependencyProperty AnimationDurationMsProperty = DependencyProperty.Register("AnimationDurationMs", typeof(int), typeof(PageIndicator), new PropertyMetadata(300));

        protected static void UpdateIndicatorIndex(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not PageIndicator indicator)
                return;

            // WPF raises this callback only when the value actually differs, so the old value is
            // never the new selected index; storing it lets OnRender shrink that dot.
            indicator._lastSelectedIndex = (int)e.OldValue;
            
            // With a zero or negative duration no clocks are built here.
            if (indicator.AnimationDurationMs > 0)
            {
                var duration = new Duration(TimeSpan.FromMilliseconds(indicator.AnimationDurationMs));
                // The two clocks run between the full radius and 0, e.g. IndicatorSize 16 gives 8
                // → 0 for the old dot and 0 → 8 for the new one, replacing the clocks of the
                // previous change. With the default HoldEnd fill behaviour each clock keeps its
                // end value, so the old dot's overlay stays at radius 0.
                var reduceAnimation = new DoubleAnimation(indicator.IndicatorRadius, 0, duration);
                indicator._reduceAnimationClock = reduceAnimation.CreateClock();

                var increaseAnimation = new DoubleAnimation(0, indicator.IndicatorRadius, duration);
                indicator._increaseAnimationClock = increaseAnimation.CreateClock();
            }
            
            indicator.InvalidateMeasure();
            indicator.InvalidateVisual();
        }

        /// <summary>
        /// -1 means there was no earlier selection, so before the first change no dot matches it
        /// and nothing shrinks.
        /// </summary>
        private int _lastSelectedIndex = -1;
        /// <summary>
        /// Created once in the constructor and shared by the click-area ellipses and the overlay
        /// pen.
        /// </summary>
        private readonly Brush _transparentBrush;
        /// <summary>
        /// Null until the first selection change with a positive duration; a null clock makes
        /// OnRender draw the overlay at full radius.
        /// </summary>
        private AnimationClock? _reduceAnimationClock;
        private AnimationClock? _increaseAnimationClock;

        protected static void UpdateIndicatorAndLayout(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not PageIndicator indicator)
                return;

            indicator.InvalidateMeasure();

            indicator.InvalidateVisual();
        }

        protected static void UpdateIndicator(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PageIndicator)?.InvalidateVisual();
        }

        public PageIndicator()
        {
            MouseLeftButtonUp += PageIndicator_MouseLeftButtonUp;

            _transparentBrush = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
        }

        private void PageIndicator_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (Command == null)
                return;

            var clickPoint = e.GetPosition(this);

            // Integer division maps the X position to a cell: with IndicatorSize 16, border 0 and
            // padding 8 each cell is 24 wide, so X = 50 gives 50 / 24 = 2, the third dot.
            var index = (int)clickPoint.X / SpacePerIndicator;

            // Clicks beyond the last cell give an index of PageCount or more and are ignored.
            if (index < 0 || index >= PageCount)
                return;

            if (Command?.CanExecute(index) == true)
                Command?.Execute(index);
        }

        protected double IndicatorRadius => IndicatorSize / 2d;

        /// <summary>
        /// Width and height of one marker's square cell; the defaults give 16 + 0 + 8 = 24.
        /// </summary>
        protected int SpacePerIndicator => IndicatorSize + IndicatorBorderSize + IndicatorPadding;

        /// <summary>
        /// Bounds the whole strip, PageCount cells wide and one cell high, so the shape measures to
        /// that size; five default pages give 120 × 24.
        /// </summary>
        protected override Geometry DefiningGeometry => new EllipseGeometry(new Rect(new Size(SpacePerIndicator * PageCount, SpacePerIndicator)));

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Without a border width no pen is used, so the dot has no outline.
            var indicatorPen = IndicatorBorderSize > 0 ? new Pen(IndicatorBorderBackground, IndicatorBorderSize) : null;
            // The overlay pen paints nothing, so the outline drawn beneath the selected dot stays
            // visible.
            var animationPen = new Pen(_transparentBrush, IndicatorBorderSize);

            for (var i = 0; i < PageCount; i++)
            {
                // Centre of cell i: with a 24-wide cell, dot 1 is at (36, 12).
                var indicatorCenterPoint = new Point(i * SpacePerIndicator + SpacePerIndicator / 2d, SpacePerIndicator / 2d);

                // The click disc reaches IndicatorPadding beyond the dot, 8 + 8 = 16 with the
                // defaults, wider than the half cell of 12, so neighbouring click areas overlap.
                var clickRadius = IndicatorRadius + IndicatorPadding;

                // A transparent fill, unlike a null one, is hit-testable, so clicks in the padding
                // around a dot still reach the mouse handler.
                drawingContext.DrawEllipse(_transparentBrush, null, indicatorCenterPoint, clickRadius, clickRadius);
                drawingContext.DrawEllipse(IndicatorBackground, indicatorPen, indicatorCenterPoint, IndicatorRadius, IndicatorRadius);

                // Only the selected and the previous dot get the coloured overlay; every other dot
                // shows IndicatorBackground only.
                if (i == SelectedPageIndex || i == _lastSelectedIndex)
                {
                    if (i == _lastSelectedIndex && AnimationDurationMs < 1)
                        continue;

                    // The selected dot grows with the increase clock, the previous one shrinks
                    // with the reduce clock.
                    var animation = i == SelectedPageIndex ? _increaseAnimationClock : _reduceAnimationClock;
                        
                        // The centre is not animated, and both radii share one clock so the dot
                        // stays circular while it resizes.
                        drawingContext.DrawEllipse(
                            IndicatorSelectedBackground, 
                            animationPen, 
                            indicatorCenterPoint, 
                            null, 
                            IndicatorRadius, 
                            animation,
                            IndicatorRadius, 
                            animation);
                }
            }
        }
    }
}
