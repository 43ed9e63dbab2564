/*
 * Draws the geometric topology being built: straight lanes as black lines, Bezier lanes as black
 * curves, and a blue dot at the start node of each lane whose start node holds a generator. Each
 * render redraws the whole topology into the visual, replacing earlier content, and needs
 * `GeometricTopology` set beforehand.
 */
using Microscopic_Traffic_Simulator___Model.GeometricObjects;
using System.Windows;
using System.Windows.Media;

namespace Microscopic_Traffic_Simulator.Renderers
{
    internal class TopologyRenderer : VisualCanvasRenderer
    {
        internal TopologyRenderer(DrawingVisual visual) : base(visual)
        {
        }

        private GeometricTopology geometricTopology;
        internal GeometricTopology GeometricTopology
        {
            set { geometricTopology = value; }
        }


        /// <summary>
        /// Given in drawing units after transformation, so the dot keeps the same on-screen size at
        /// any scale.
        /// </summary>
        private const double GeneratorCircleRadius = 2;


        protected override void Render(Point currentMouseLocation)
        {
            RenderTopology();
        }


        internal void RenderTopology()
        {
            // `RenderOpen` discards the previous drawing, so every lane is redrawn each time.
            using (DrawingContext dc = visual.RenderOpen())
            {
                foreach (var lane in geometricTopology.Lanes)
                {
                    // A lane of any other type gets no outline but can still get a generator dot.
                    if (lane is Microscopic_Traffic_Simulator___Model.GeometricObjects.Lanes.StraightLane)
                    {
                        dc.DrawLine(
                            new Pen(Brushes.Black, 1),
                            TransformRealWorldPoint(lane.StartNode.Location), TransformRealWorldPoint(lane.EndNode.Location)
                        );
                    }
                    else if (lane is Microscopic_Traffic_Simulator___Model.GeometricObjects.Lanes.BezierLane)
                    {
                        var bezierLane = lane as Microscopic_Traffic_Simulator___Model.GeometricObjects.Lanes.BezierLane;

                        // The null brush leaves the curve unfilled. The control points go through
                        // the same transform, so the curve matches the drawn nodes.
                        dc.DrawGeometry(null,
                            new Pen(Brushes.Black, 1),
                            new BezierCurveGeometryCreator().GetBezierCurveGeometry(
                                    TransformRealWorldPoint(bezierLane.StartNode.Location), TransformRealWorldPoint(bezierLane.EndNode.Location),
                                    TransformRealWorldPoint(bezierLane.FirstControlLocation), TransformRealWorldPoint(bezierLane.SecondControlLocation)
                        ));
                    }

                    if (lane.StartNode.ContainsGenerator)
                        dc.DrawEllipse(Brushes.Blue, null, TransformRealWorldPoint(lane.StartNode.Location),
                            GeneratorCircleRadius, GeneratorCircleRadius
                        );


                }
            }
        }
    }
}
