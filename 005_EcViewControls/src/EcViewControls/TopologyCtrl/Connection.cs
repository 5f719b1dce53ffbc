using System.Windows;
using System.Windows.Media;

namespace EcViewControls.TopologyCtrl
{
    /// <summary>
    /// A cable between two connectors, drawn as a line with an optional symbol at each end.
    /// </summary>
    public class Connection : FrameworkElement
    {
        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Brush), typeof(Connection),
                new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.AffectsRender));

        public Connection(Connector source, Connector sink)
        {
            Source = source;
            Sink = sink;
            IsHitTestVisible = false;
        }

        public Connector Source { get; private set; }

        public Connector Sink { get; private set; }

        public ArrowSymbol SourceArrowSymbol { get; set; }

        public ArrowSymbol SinkArrowSymbol { get; set; }

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Point source = Source.Position;
            Point sink = Sink.Position;
            drawingContext.DrawLine(new Pen(Stroke, 1.5), source, sink);
            DrawSymbol(drawingContext, SourceArrowSymbol, source, sink);
            DrawSymbol(drawingContext, SinkArrowSymbol, sink, source);
        }

        /// <summary>
        /// Draws the symbol at the end point; an arrow or diamond points away from the other end.
        /// </summary>
        private void DrawSymbol(DrawingContext drawingContext, ArrowSymbol symbol, Point end, Point other)
        {
            switch (symbol)
            {
                case ArrowSymbol.ECircleGray:
                    drawingContext.DrawEllipse(Brushes.Gray, null, end, 3, 3);
                    return;
                case ArrowSymbol.ECircleYellow:
                    drawingContext.DrawEllipse(Brushes.Yellow, null, end, 3, 3);
                    return;
                case ArrowSymbol.ECircleRed:
                    drawingContext.DrawEllipse(Brushes.Red, null, end, 3, 3);
                    return;
                case ArrowSymbol.EArrow:
                case ArrowSymbol.EDiamond:
                    break;
                default:
                    return;
            }

            Vector direction = end - other;
            if (direction.Length == 0)
                return;
            direction.Normalize();
            var normal = new Vector(-direction.Y, direction.X);
            Point back = end - direction * 8;
            var figure = new PathFigure { StartPoint = end, IsClosed = true, IsFilled = true };
            figure.Segments.Add(new LineSegment(back + normal * 4, true));
            if (symbol == ArrowSymbol.EDiamond)
                figure.Segments.Add(new LineSegment(end - direction * 16, true));
            figure.Segments.Add(new LineSegment(back - normal * 4, true));
            drawingContext.DrawGeometry(Stroke, null, new PathGeometry(new[] { figure }));
        }
    }
}
