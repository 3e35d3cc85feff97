/*
 * Draws a filled, closed star polygon inside a RosetteSize square, with SpikeCount spikes whose
 * tips sit on the outer circle and whose valleys sit SpikeHeight/2 further in. Changing any of the
 * three properties clears the cached geometry and requests a new measure and render. OnRender
 * computes the points each time it runs.
 */
namespace Utilzr.WPF.Shapes
{
	using System.Windows;
	using System.Windows.Media;
	using System.Windows.Shapes;

	public class RosetteShape : Shape
	{
		public static readonly DependencyProperty RosetteSizeProperty = DependencyProperty.Register("RosetteSize", typeof(double), typeof(RosetteShape), new PropertyMetadata(100.0, UpdateRosette));
		public static readonly DependencyProperty SpikeCountProperty = DependencyProperty.Register("SpikeCount", typeof(int), typeof(RosetteShape), new PropertyMetadata(16, UpdateRosette));
		public static readonly DependencyProperty SpikeHeightProperty = DependencyProperty.Register("SpikeHeight", typeof(double), typeof(RosetteShape), new UIPropertyMetadata(10.0, UpdateRosette));
		private Geometry _definingGeometry;

		public double RosetteSize
		{
			get { return (double)GetValue(RosetteSizeProperty); }
			set { SetValue(RosetteSizeProperty, value); }
		}

		public int SpikeCount
		{
			get { return (int)GetValue(SpikeCountProperty); }
			set { SetValue(SpikeCountProperty, value); }
		}

		public double SpikeHeight
		{
			get { return (double)GetValue(SpikeHeightProperty); }
			set { SetValue(SpikeHeightProperty, value); }
		}

		protected static void UpdateRosette(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (d is RosetteShape rosetteShape)
			{
				// Clearing the cache makes DefiningGeometry rebuild the circle with the new
				// RosetteSize.
				rosetteShape._definingGeometry = null;
				rosetteShape.InvalidateMeasure();
				rosetteShape.InvalidateVisual();
			}
		}

		/// <summary>
		/// Lazily built circle of diameter RosetteSize, which Shape uses for sizing; the star
		/// itself is drawn in OnRender.
		/// </summary>
		protected override Geometry DefiningGeometry => _definingGeometry ??
			(_definingGeometry = new EllipseGeometry(new Rect(new Size(RosetteSize, RosetteSize))));

		protected override void OnRender(DrawingContext drawingContext)
		{
			// Outer and inner points alternate. With 16 spikes there are 32 points, outer ones at
			// 0, 22.5, 45… degrees and inner ones at 11.25, 33.75… degrees.
			Point[] pointArray = new Point[SpikeCount * 2];
			double angleStep = 360.0 / SpikeCount;
			Point centerPoint = GetCenterPoint();
			for (int index = 0; index < SpikeCount; ++index)
			{
				pointArray[index * 2] = PointAtAngle(angleStep * index, centerPoint, true);
				pointArray[index * 2 + 1] = PointAtAngle(angleStep * index + (angleStep / 2.0), centerPoint, false);
			}

			var geometry = new StreamGeometry();
			using (var streamGeometryContext = geometry.Open())
			{
				// The figure is filled and closed, so the last inner point joins back to the first
				// outer point.
				streamGeometryContext.BeginFigure(pointArray[0], true, true);
				for (int index = 1; index < pointArray.Length; ++index)
				{
					streamGeometryContext.LineTo(pointArray[index], true, true);
				}
			}

			// Freezing makes the geometry read-only before it is drawn.
			geometry.Freeze();
			drawingContext.DrawGeometry(Fill, new Pen(Stroke, StrokeThickness), geometry);
		}

		protected Point PointAtAngle(double angle, Point center, bool isOuterPoint)
		{
			double radians = angle * 0.017453292519943295;
			// The radius is RosetteSize / 2 when isOuterPoint is true and shrinks by SpikeHeight /
			// 2 otherwise, so the defaults give 50 and 45.
			double dx = ((RosetteSize - (isOuterPoint ? 0.0 : SpikeHeight)) / 2.0) * System.Math.Cos(radians);
			double dy = ((RosetteSize - (isOuterPoint ? 0.0 : SpikeHeight)) / 2.0) * System.Math.Sin(radians);

			// Y grows downward in WPF, so angles run clockwise from the positive X axis. With the
			// defaults, the point at 0° is (100, 50).
			return new Point { X = dx + center.X, Y = center.Y + dy };
		}

		protected Point GetCenterPoint()
		{
			// The centre is half the size on both axes, so the outer tips touch the edges of the
			// RosetteSize square.
			double centerX = RosetteSize / 2.0;
			double centerY = RosetteSize / 2.0;
			return new Point(centerX, centerY);
		}
	}
}
