/*
 * Draws a corner ribbon: a band cut diagonally across the top-left corner, a small shaded triangle
 * at each end and optional text rotated -45° to run along the band. OnRender works out the band's
 * position from RibbonSize; when Text is set, CalculateTextAndRibbonHeight grows the bar height
 * until the formatted text fits and stores it in ActualRibbonBarHeight. DefiningGeometry reads
 * that value for the element's square bounds, falling back to RibbonBarHeight before the first
 * render. Each property change only triggers a repaint, which redoes the whole calculation.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Utilzr.WPF.Extension;
using Brush = System.Windows.Media.Brush;
using FontWeight = System.Windows.FontWeight;
using Pen = System.Windows.Media.Pen;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using SystemFonts = System.Drawing.SystemFonts;

namespace Utilzr.WPF.Shapes
{
    public class RibbonShape : Shape
    {
        /// <summary>
        /// Stored through RosetteSizeProperty; sets how far from the corner the band's inner edge
        /// lies, via iscolesesSide in OnRender.
        /// </summary>
        public double RibbonSize
        {
            get => (double)GetValue(RosetteSizeProperty);
            set => SetValue(RosetteSizeProperty, value);
        }

        /// <summary>
        /// Requested bar height measured along each axis; the drawn height can be larger when the
        /// text needs more room.
        /// </summary>
        public double RibbonBarHeight
        {
            get => (double)GetValue(RibbonBarHeightProperty);
            set => SetValue(RibbonBarHeightProperty, value);
        }

        public double GripSize
        {
            get => (double)GetValue(GripSizeProperty);
            set => SetValue(GripSizeProperty, value);
        }

        public Brush GripShadowBrush
        {
            get => (Brush)GetValue(GripShadowBrushProperty);
            set => SetValue(GripShadowBrushProperty, value);
        }

        public Brush TextBrush
        {
            get => (Brush)GetValue(TextBrushProperty);
            set => SetValue(TextBrushProperty, value);
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Thickness TextMargin
        {
            get => (Thickness)GetValue(TextMarginProperty);
            set => SetValue(TextMarginProperty, value);
        }

        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public FontWeight FontWeight
        {
            get => (FontWeight)GetValue(FontWeightProperty);
            set => SetValue(FontWeightProperty, value);
        }

        /// <summary>
        /// Positive infinity until the first OnRender, which sets it to RibbonBarHeight or to the
        /// grown height; DefiningGeometry treats infinity as not yet computed.
        /// </summary>
        public double ActualRibbonBarHeight { get; private set; } = Double.PositiveInfinity;

        public static readonly DependencyProperty RosetteSizeProperty = DependencyProperty.Register(nameof(RibbonSize), typeof(double), typeof(RibbonShape), new UIPropertyMetadata(100d, UpdateRibbon));
        public static readonly DependencyProperty RibbonBarHeightProperty = DependencyProperty.Register(nameof(RibbonBarHeight), typeof(double), typeof(RibbonShape), new UIPropertyMetadata(25d, UpdateRibbon));
        public static readonly DependencyProperty GripSizeProperty = DependencyProperty.Register(nameof(GripSize), typeof(double), typeof(RibbonShape), new UIPropertyMetadata(10d, UpdateRibbon));
        /// <summary>
        /// Half-transparent black laid over the grip fill to darken the ribbon ends.
        /// </summary>
        public static readonly DependencyProperty GripShadowBrushProperty = DependencyProperty.Register(nameof(GripShadowBrush), typeof(Brush), typeof(RibbonShape), new UIPropertyMetadata(new SolidColorBrush(System.Windows.Media.Color.FromArgb(128, 0, 0, 0)), UpdateRibbon));
        public static readonly DependencyProperty TextBrushProperty = DependencyProperty.Register(nameof(TextBrush), typeof(Brush), typeof(RibbonShape), new UIPropertyMetadata(new SolidColorBrush(System.Windows.Media.Colors.Black), UpdateRibbon));
        public static readonly DependencyProperty TextProperty = DependencyProperty.Register(nameof(Text), typeof(string), typeof(RibbonShape), new UIPropertyMetadata(null, UpdateRibbon));
        public static readonly DependencyProperty FontSizeProperty = DependencyProperty.Register(nameof(FontSize), typeof(double), typeof(RibbonShape), new UIPropertyMetadata(12d, UpdateRibbon));
        public static readonly DependencyProperty TextMarginProperty = DependencyProperty.Register(nameof(TextMargin), typeof(Thickness), typeof(RibbonShape), new UIPropertyMetadata(new Thickness(10, 5 ,10 ,5), UpdateRibbon));
        public static readonly DependencyProperty FontWeightProperty = DependencyProperty.Register(nameof(FontWeight), typeof(FontWeight), typeof(RibbonShape), new UIPropertyMetadata(FontWeights.Normal, UpdateRibbon));

        /// <summary>
        /// Only repaints; OnRender recomputes the text layout and bar height each time.
        /// </summary>
        protected static void UpdateRibbon(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as RibbonShape)?.InvalidateVisual();
        }

        /// <summary>
        /// A square of RibbonSize + bar height + GripSize per side; the defaults give 100 + 25 + 10
        /// = 135.
        /// </summary>
        protected override Geometry DefiningGeometry => 
            double.IsInfinity(ActualRibbonBarHeight) ? 
                new RectangleGeometry(new Rect(new Size(RibbonSize + RibbonBarHeight + GripSize, RibbonSize + RibbonBarHeight + GripSize))) : 
                new RectangleGeometry(new Rect(new Size(RibbonSize + ActualRibbonBarHeight + GripSize, RibbonSize + ActualRibbonBarHeight + GripSize)));

        /// <summary>
        /// Built from the family name of the System.Drawing default font; TypeFace rebuilds it only
        /// if the field is null.
        /// </summary>
        private Typeface? _typeFaceUnsafe = new Typeface(SystemFonts.DefaultFont.FontFamily.Name);
        private Typeface TypeFace => _typeFaceUnsafe ??= new Typeface(SystemFonts.DefaultFont.FontFamily.Name);

        public RibbonShape()
        {
            // The FormattedText is built with the DPI from GetDpi, so a redraw after a DPI change
            // rebuilds it with the current value.
            this.RegisterDpiChanged(InvalidateVisual);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // Distance from the corner to the band's inner edge on both axes: RibbonSize 100 gives
            // 50 × √2 ≈ 70.71.
            var iscolesesSide = RibbonSize / 2 * Math.Sqrt(2);

            var pen = new Pen(Stroke, StrokeThickness);

            Point textOrigin = new(), textMidpoint = new();
            FormattedText? ft = null;

            if (!String.IsNullOrEmpty(Text))
            {
                // With text the bar height may grow, and the out points place the text for the
                // rotation drawn last.
                ft = CalculateTextAndRibbonHeight(iscolesesSide, RibbonBarHeight, out textMidpoint, out textOrigin);   
            }
            else
            {
                // Without text the requested height is used as it is.
                ActualRibbonBarHeight = RibbonBarHeight;
            }

            // The band lies between two diagonals: the inner edge from (0, s) to (s, 0) and the
            // outer from (0, s + h) to (s + h, 0), with s = iscolesesSide and h =
            // ActualRibbonBarHeight; with 70.71 and 25 the outer edge meets the axes at 95.71.
            var rect = new List<Point>
            {
                new(0, iscolesesSide),
                new(0, iscolesesSide + ActualRibbonBarHeight),
                new(iscolesesSide + ActualRibbonBarHeight, 0),
                new(iscolesesSide, 0)
            };

            DrawShape(drawingContext, rect, Fill, pen);
            // Rotates -45° about the band's end on the left edge, so the grip triangle built
            // axis-aligned from that point is turned with it.
            var rt = new RotateTransform(-45, 0, iscolesesSide + ActualRibbonBarHeight);
            drawingContext.PushTransform(rt);

            var griplist = new List<Point>
            {
                new(0, iscolesesSide + ActualRibbonBarHeight),
                new(0, iscolesesSide + ActualRibbonBarHeight + GripSize),
                new(GripSize, iscolesesSide + ActualRibbonBarHeight)
            };

            // Each grip is filled like the band, then painted again with GripShadowBrush to darken
            // it.
            DrawShape(drawingContext, griplist, Fill, pen);

            DrawShape(drawingContext, griplist, GripShadowBrush, pen);
            drawingContext.Pop();

            // The same for the other end, rotating about the band's end on the top edge.
            var rt2 = new RotateTransform(-45, iscolesesSide + ActualRibbonBarHeight, 0);
            drawingContext.PushTransform(rt2);

            var griplist2 = new List<Point>
            {
                new(iscolesesSide + ActualRibbonBarHeight, 0),
                new(iscolesesSide + ActualRibbonBarHeight, GripSize),
                new(iscolesesSide + ActualRibbonBarHeight - GripSize, 0),
            };
            DrawShape(drawingContext, griplist2, Fill, pen);

            DrawShape(drawingContext, griplist2, GripShadowBrush, pen);
            drawingContext.Pop();

            // Half the grip's diagonal: GripSize 10 gives 5 × √2 ≈ 7.07, and the element is
            // shifted up and left by that amount.
            var griphyp = GripSize / 2 * Math.Sqrt(2);
            Margin = new Thickness(-griphyp, -griphyp, 0, 0);

            if (ft == null)
                return;

            // Rotating about the text midpoint lines the centred text up with the band.
            var rt3 = new RotateTransform(-45, textMidpoint.X, textMidpoint.Y);
            drawingContext.PushTransform(rt3);

            drawingContext.DrawText(ft, textOrigin);
            drawingContext.Pop();
        }

        /// <summary>
        /// Builds one closed, filled figure from the points in order; the list needs at least one
        /// point because points[0] starts the figure. The first point is also passed to LineTo,
        /// which adds a zero-length segment. Freezing makes the geometry unmodifiable before it is
        /// drawn.
        /// </summary>
        private void DrawShape(DrawingContext dc, List<Point> points, Brush fill, Pen pen)
        {
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(points[0], true, true);

                foreach (var point in points)
                {
                    context.LineTo(point, true, true);

                }
            }

            geometry.Freeze();

            dc.DrawGeometry(fill, pen, geometry);
        }

        /// <summary>
        /// Calculates the necessarily ribbon height for the text. Recursive function that increases the ribbon height until the text fits;
        /// </summary>
        /// <returns>The FormattedText adjusted to the given ribbon height</returns>
        private FormattedText CalculateTextAndRibbonHeight(double iscolesesSide, double ribbonHeight, out Point textMidpoint, out Point textOrigin)
        {
            // The band's centreline meets both axes at c: with iscolesesSide 70.71 and height 25,
            // c = 83.21, and the centreline's length between the axes is hyp = c√2 ≈ 117.68.
            var c = iscolesesSide + ribbonHeight / 2;
            var hyp = c * Math.Sqrt(2);

            var halfCSquared = Math.Pow(c / 2, 2);

            // sqrt((c√2 / 2)² − (c / 2)²) reduces to c / 2, so textMidpoint is the centre of that
            // centreline, about (41.61, 41.61) in the example.
            var y = Math.Sqrt(Math.Pow(hyp / 2, 2) - halfCSquared);

            textMidpoint = new Point(y, y);
            // Uneven margins shift the midpoint; the default 10, 5, 10, 5 gives offsets of 0.
            var xOffset = TextMargin.Left - TextMargin.Right;
            var yOffset = TextMargin.Top - TextMargin.Bottom;
            textMidpoint.Offset(xOffset, yOffset);


            var ft = new FormattedText(
                Text,
                CultureInfo.CurrentCulture,
                CultureInfo.CurrentCulture.TextInfo.IsRightToLeft ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight,
                TypeFace,
                FontSize,
                TextBrush,
                this.GetDpi());

            // Lines are centred and cut to an ellipsis when a word does not fit the width.
            ft.TextAlignment = TextAlignment.Center;
            ft.Trimming = TextTrimming.CharacterEllipsis;

            ft.SetFontWeight(FontWeight);
            

            // The text may use the centreline length minus the horizontal margins, 117.68 − 20 =
            // 97.68 in the example.
            ft.MaxTextWidth = hyp - TextMargin.Left - TextMargin.Right;

            // The origin is the top-left of the text box, half its width and height before the
            // midpoint, so the box is centred on the point OnRender rotates around.
            textOrigin = new Point(textMidpoint.X, textMidpoint.Y);

            var xMovement = ft.MaxTextWidth / 2;
            var yMovement = ft.Height / 2;
            textOrigin.Offset(-xMovement, -yMovement);

            // Perpendicular thickness of the band, height / √2: 25 gives 17.68.
            var bandThickness = Math.Sqrt(Math.Pow(ribbonHeight, 2) / 2);
            // Room left after the text height plus vertical margins; a text 16 high with margins 5
            // + 5 leaves 17.68 − 26 = −8.32.
            var margin = bandThickness - (ft.Height + TextMargin.Bottom + TextMargin.Top);

            if (margin < 0)
            {
                // The cast truncates −8.32 to −8, and the + 1 makes each step grow the thickness
                // by at least 1: 17.68 + 8 + 1 = 26.68, a height of 26.68 × √2 ≈ 37.73. The call
                // repeats with that height, which also widens the text area, until the margin is
                // no longer negative.
                var newBandThickness = bandThickness + Math.Abs((int) margin) + 1;
                var newribbonheight = Math.Sqrt(2 * Math.Pow(newBandThickness, 2));

                return CalculateTextAndRibbonHeight(iscolesesSide, newribbonheight, out textMidpoint, out textOrigin);
            }
            else
            {
                // Only the fitting height is stored, and the out points come from that final call.
                ActualRibbonBarHeight = ribbonHeight;
            }

            return ft;
        }
    }
}
