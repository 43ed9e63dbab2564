/*
 * Previews a lane shaped as a cubic Bézier curve, built with four clicks. The base class places
 * the start and end, the third click sets the first control point, and later clicks set the
 * second. Until a control point exists, the cursor stands in for it, so the preview bends as the
 * mouse moves. Once all four points exist, each can be dragged: the two control points are added
 * to the base hit test and to the move step, and reset clears them before the base clears the
 * rest.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Microscopic_Traffic_Simulator.Renderers
{
    class BezierLaneBuildingRenderer : LaneBuildingRenderer
    {
        /// <summary>
        /// Extends the base index table. The control points' squared distances are appended after
        /// start (0) and end (1), so they sit at 2 and 3 in the distance list.
        /// </summary>
        protected class BezierLanePoints : LaneBuildingRenderer.LanePoints
        {
            internal const int FirstControlPoint = 2;

            internal const int SecondControlPoint = 3;
        }

        /// <summary>
        /// Radius in pixels of the filled dot that marks each control point. It is smaller than the
        /// hollow dragging circles drawn once the lane is defined.
        /// </summary>
        private const double ControlPointCircleRadius = 2;

        /// <summary>
        /// Kept in world meters like the base points, so the control points stay fixed on the lane
        /// when the view is zoomed or panned.
        /// </summary>
        protected Point? firstWorldControlPoint = null;

        public Point? FirstWorldControlPoint
        {
            get
            {
                return this.firstWorldControlPoint;
            }
        }

        protected bool isFirstControlPointBeingDragged;

        protected Point? secondWorldControlPoint = null;

        public Point? SecondWorldControlPoint
        {
            get
            {
                return this.secondWorldControlPoint;
            }
        }

        /// <summary>
        /// Set while the second control point is being dragged.
        /// </summary>
        protected bool secondControlPointIsMoving;

        internal BezierLaneBuildingRenderer(DrawingVisual visual)
            : base(visual)
        {

        }

        /// <summary>
        /// A Bézier lane counts as defined only when the control points are set as well as start
        /// and end.
        /// </summary>
        internal override bool IsLaneDefined
        {
            get
            {
                return base.IsLaneDefined
                    && firstWorldControlPoint.HasValue
                    && secondWorldControlPoint.HasValue;
            }
        }

        internal override bool IsSomePointBeingDragged
        {
            get
            {
                return base.IsSomePointBeingDragged
                    || isFirstControlPointBeingDragged
                    || secondControlPointIsMoving;
            }
        }

        /// <summary>
        /// Chooses the preview by how many points exist. With no start, nothing is drawn. With only
        /// the start, the base draws a straight line to the cursor. With start and end, the cursor
        /// acts as both control points; with one control point, it acts as the second. With all
        /// four, the stored curve is drawn and the cursor is ignored.
        /// </summary>
        internal override void RenderBuildingLane(
            Point cursorPointOnCanvas)
        {
            if (startWorldPoint.HasValue)
            {
                if (endWorldPoint.HasValue)
                {
                    // The base method, which normally records the cursor, is not called on these
                    // branches, so it is recorded here for the parameterless RenderBuildingLane to
                    // replay.
                    lastCursorPointOnCanvas = cursorPointOnCanvas;
                    if (firstWorldControlPoint.HasValue)
                    {
                        if (secondWorldControlPoint.HasValue)
                        {
                            using (DrawingContext dc = this.visual.RenderOpen())
                            {
                                dc.DrawGeometry(null
                                    , pen
                                    , new BezierCurveGeometryCreator().GetBezierCurveGeometry(
                                    this.TransformRealWorldPoint(this.startWorldPoint.Value)
                                    , this.TransformRealWorldPoint(this.endWorldPoint.Value)
                                    , this.TransformRealWorldPoint(this.firstWorldControlPoint.Value)
                                    , this.TransformRealWorldPoint(this.secondWorldControlPoint.Value)
                                    ));
                                dc.DrawEllipse(Brushes.Green, null
                                    , this.TransformRealWorldPoint(firstWorldControlPoint.Value)
                                    , ControlPointCircleRadius, ControlPointCircleRadius);
                                dc.DrawEllipse(Brushes.Green, null
                                    , this.TransformRealWorldPoint(secondWorldControlPoint.Value)
                                    , ControlPointCircleRadius, ControlPointCircleRadius);

                                // With all four points set, this holds, and hollow circles mark
                                // every point that can be grabbed for dragging.
                                if (this.IsLaneDefined)
                                {
                                    dc.DrawEllipse(null
                                        , this.pen
                                        , this.TransformRealWorldPoint(startWorldPoint.Value)
                                        , DraggingCircleRadius
                                        , DraggingCircleRadius);

                                    dc.DrawEllipse(null
                                        , this.pen
                                        , this.TransformRealWorldPoint(endWorldPoint.Value)
                                        , DraggingCircleRadius
                                        , DraggingCircleRadius);

                                    dc.DrawEllipse(null
                                        , this.pen
                                        , this.TransformRealWorldPoint(firstWorldControlPoint.Value)
                                        , DraggingCircleRadius
                                        , DraggingCircleRadius);

                                    dc.DrawEllipse(null
                                        , this.pen
                                        , this.TransformRealWorldPoint(secondWorldControlPoint.Value)
                                        , DraggingCircleRadius
                                        , DraggingCircleRadius);
                                }
                            }
                        }
                        else
                        {
                            using (DrawingContext dc = this.visual.RenderOpen())
                            {
                                // The moving cursor takes the place of the missing second control
                                // point.
                                dc.DrawGeometry(null
                                    , pen
                                    , new BezierCurveGeometryCreator().GetBezierCurveGeometry(
                                    this.TransformRealWorldPoint(this.startWorldPoint.Value)
                                    , this.TransformRealWorldPoint(this.endWorldPoint.Value)
                                    , this.TransformRealWorldPoint(this.firstWorldControlPoint.Value)
                                    , cursorPointOnCanvas
                                    ));
                                dc.DrawEllipse(Brushes.Green, null
                                    , this.TransformRealWorldPoint(this.firstWorldControlPoint.Value)
                                    , ControlPointCircleRadius, ControlPointCircleRadius);
                            }
                        }
                    }
                    else
                    {
                        using (DrawingContext dc = this.visual.RenderOpen())
                        {
                            // Passing the cursor as both control points makes the preview bow
                            // toward the mouse.
                            dc.DrawGeometry(null
                                , pen
                                , new BezierCurveGeometryCreator().GetBezierCurveGeometry(
                                this.TransformRealWorldPoint(this.startWorldPoint.Value)
                                , this.TransformRealWorldPoint(this.endWorldPoint.Value)
                                , cursorPointOnCanvas
                                , cursorPointOnCanvas
                                ));
                        }
                    }
                }
                else
                {
                    base.RenderBuildingLane(cursorPointOnCanvas);
                }
            }
        }

        /// <summary>
        /// Each call fills the next empty point, in the order start, end, first control point,
        /// second control point. Once the first control point exists, every further call replaces
        /// the second.
        /// </summary>
        internal override void SetPoint(Point cursorPointOnCanvas)
        {
            if (firstWorldControlPoint.HasValue)
            {
                secondWorldControlPoint =
                    TransformCanvasPoint(cursorPointOnCanvas);
                RenderBuildingLane(cursorPointOnCanvas);
            }
            else if (endWorldPoint.HasValue)
            {
                firstWorldControlPoint = TransformCanvasPoint(cursorPointOnCanvas);
                RenderBuildingLane(cursorPointOnCanvas);
            }
            else
            {
                // Start or end is still being placed, which the base handles.
                base.SetPoint(cursorPointOnCanvas);
            }
        }

        internal override void ResetRendererAndClearAnyPreview()
        {
            // Clearing the control points together with the base's start and end makes
            // IsLaneDefined false, and the base also empties the visual.
            this.firstWorldControlPoint
                    = this.secondWorldControlPoint
                        = null;
            base.ResetRendererAndClearAnyPreview();
        }

        internal override void ResetDraggingOfPoint()
        {
            base.ResetDraggingOfPoint();
            isFirstControlPointBeingDragged
                = secondControlPointIsMoving
                = false;
        }

        /// <summary>
        /// Adding a vector to a null Point? gives null, so unset control points stay unset. Points
        /// not being dragged get a zero vector, and the base then moves start or end and redraws.
        /// </summary>
        internal override void MovePointOfLane(Point point)
        {
            this.firstWorldControlPoint = firstWorldControlPoint
                + GetVectorOfMoveOfPointIfItIsBeingDragged(
                    point
                    , isFirstControlPointBeingDragged);

            secondWorldControlPoint = secondWorldControlPoint
                + GetVectorOfMoveOfPointIfItIsBeingDragged(
                    point
                    , secondControlPointIsMoving);
            base.MovePointOfLane(point);
        }

        internal override void InitializeDraggingModeOfAPointIfAnyIsNear(
            Point cursorPointOnCanvas)
        {
            // The base call already receives this override's four distances, so start and end are
            // only grabbed if no control point is nearer. Every distance reads a point's Value, so
            // all four points must be set before this is called.
            base.InitializeDraggingModeOfAPointIfAnyIsNear(cursorPointOnCanvas);
            IList<double> squaredDistances = GetSquaredDistancesOfCanvasPointToWorldLanePoints(
                cursorPointOnCanvas);

            // A point is flagged only if it is within DraggingCircleRadius pixels and no lane
            // point is nearer. For example, squared distances 9, 25, 4, 30 flag only the first
            // control point, because 4 < 16 and it is the smallest.
            SetPointToDraggingModeIfCursorIsNearAndDragging(
                ref isFirstControlPointBeingDragged
                , cursorPointOnCanvas
                , squaredDistances[BezierLanePoints.FirstControlPoint]
                , squaredDistances
                );
            SetPointToDraggingModeIfCursorIsNearAndDragging(
                ref secondControlPointIsMoving
                , cursorPointOnCanvas
                , squaredDistances[BezierLanePoints.SecondControlPoint],
                squaredDistances
                );
        }

        /// <summary>
        /// Appends the two control-point distances after the base ones, in the order set by
        /// BezierLanePoints.
        /// </summary>
        protected override IList<double> GetSquaredDistancesOfCanvasPointToWorldLanePoints(
            Point canvasPoint)
        {
            return base.GetSquaredDistancesOfCanvasPointToWorldLanePoints(canvasPoint)
                .Concat(new List<double>
                {
                    (canvasPoint
                        -this.TransformRealWorldPoint(firstWorldControlPoint.Value))
                        .LengthSquared,

                    (canvasPoint
                        -this.TransformRealWorldPoint(secondWorldControlPoint.Value))
                        .LengthSquared
                })
                .ToList();
        }
    }
}
