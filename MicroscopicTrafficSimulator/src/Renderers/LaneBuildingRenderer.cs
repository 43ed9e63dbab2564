/*
 * Previews a straight lane being built on a canvas. The first SetPoint fixes the start, the line
 * then follows the cursor, and later calls fix the end. Points are kept in world meters and
 * converted to pixels through the base renderer's zoom and pan, and every redraw replaces the
 * whole visual. Once both points exist, InitializeDraggingModeOfAPointIfAnyIsNear flags the
 * nearest point under the cursor, MovePointOfLane shifts it by the cursor motion, and
 * ResetDraggingOfPoint ends the drag. Virtual steps let subclasses add more points.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Microscopic_Traffic_Simulator.Renderers
{
    class LaneBuildingRenderer : VisualCanvasRenderer
    {
        /// <summary>
        /// Indices into the list returned by GetSquaredDistancesOfCanvasPointToWorldLanePoints.
        /// </summary>
        protected class LanePoints
        {
            internal const int StartPoint = 0;

            internal const int EndPoint = 1;
        }

        protected Pen pen = new Pen(Brushes.Green, PenThickness);

        internal LaneBuildingRenderer(DrawingVisual visual)
            : base(visual)
        {
            // Freezing makes the shared pen read-only, so the same pen can be used in every
            // redraw.
            pen.Freeze();
        }

        #region properties

        protected const double PenThickness = 1;

        /// <summary>
        /// Radius in pixels of the hollow circles around points that can be grabbed. It is also the
        /// hit-test distance for starting a drag.
        /// </summary>
        protected const double DraggingCircleRadius = 4;

        /// <summary>
        /// Hit tests compare squared pixel distances with it.
        /// </summary>
        protected const double DraggingCircleRadiusSquared = DraggingCircleRadius * DraggingCircleRadius;

        /// <summary>
        /// Null until the first SetPoint. Stored in world meters, not pixels.
        /// </summary>
        protected Point? startWorldPoint = null;

        internal Point? StartWorldPoint { get { return startWorldPoint; } }

        protected Point? endWorldPoint = null;

        internal Point? EndWorldPoint { get { return endWorldPoint; } }

        /// <summary>
        /// Lets the preview be redrawn after a zoom, pan or point change without a new mouse
        /// position.
        /// </summary>
        protected Point lastCursorPointOnCanvas;

        internal Point LastCursorPointOnCanvas
        {
            get
            {
                return lastCursorPointOnCanvas;
            }
        }

        internal virtual bool IsLaneDefined
        {
            get
            {
                return startWorldPoint.HasValue && endWorldPoint.HasValue;
            }
        }

        internal bool isStartPointBeingDragged;

        internal bool isEndPointBeingDragged;

        /// <summary>
        /// Canvas position at the last drag step. Each move is measured from it, and it is then
        /// advanced to the cursor.
        /// </summary>
        protected Point previousReferencePointForDragging;

        internal virtual bool IsSomePointBeingDragged
        {
            get
            {
                return isStartPointBeingDragged || isEndPointBeingDragged;
            }
        }

        #endregion

        protected override void Render(Point currentMouseLocation)
        {
            RenderBuildingLane(currentMouseLocation);
        }

        /// <summary>
        /// RenderOpen discards the visual's previous content, so each call draws the full preview.
        /// startWorldPoint must be set.
        /// </summary>
        protected void DrawPreviewStraightLane(Point endPointOnCanvas)
        {
            using (DrawingContext dc = this.visual.RenderOpen())
            {
                dc.DrawLine(pen
                    , this.TransformRealWorldPoint(startWorldPoint.Value)
                    , endPointOnCanvas
                    );
                if (this.IsLaneDefined)
                {
                    dc.DrawEllipse(null
                        , pen
                        , this.TransformRealWorldPoint(startWorldPoint.Value)
                        , DraggingCircleRadius
                        , DraggingCircleRadius);

                    dc.DrawEllipse(null
                        , pen
                        , this.TransformRealWorldPoint(endWorldPoint.Value)
                        , DraggingCircleRadius
                        , DraggingCircleRadius);
                }
            }
        }

        /// <summary>
        /// With no start point, nothing is drawn and the visual keeps its old content. Once the end
        /// exists, the line ends there and the cursor is only recorded.
        /// </summary>
        internal virtual void RenderBuildingLane(Point cursorPointOnCanvas)
        {
            this.lastCursorPointOnCanvas = cursorPointOnCanvas;
            if (startWorldPoint.HasValue)
            {
                if (endWorldPoint.HasValue)
                {
                    DrawPreviewStraightLane(
                        this.TransformRealWorldPoint(endWorldPoint.Value)
                        );
                }
                else
                {
                    DrawPreviewStraightLane(cursorPointOnCanvas);
                }
            }
        }

        internal void RenderBuildingLane()
        {
            this.RenderBuildingLane(this.lastCursorPointOnCanvas);
        }

        /// <summary>
        /// The first call sets the start, and every later call replaces the end.
        /// </summary>
        internal virtual void SetPoint(Point cursorPointOnCanvas)
        {
            if (startWorldPoint.HasValue)
            {
                endWorldPoint = TransformCanvasPoint(cursorPointOnCanvas);
            }
            else
            {
                startWorldPoint = TransformCanvasPoint(cursorPointOnCanvas);
            }
            RenderBuildingLane(cursorPointOnCanvas);
        }

        internal virtual void ResetRendererAndClearAnyPreview()
        {
            this.startWorldPoint
                = this.endWorldPoint
                    = null;

            // Opening and closing a context without drawing anything empties the visual.
            using (DrawingContext dc = this.visual.RenderOpen())
            {

            }
        }

        internal virtual void ResetDraggingOfPoint()
        {
            isStartPointBeingDragged
                    = isEndPointBeingDragged
                        = false;
        }

        /// <summary>
        /// Nullable addition leaves unset points null, and points not being dragged get a zero
        /// vector.
        /// </summary>
        internal virtual void MovePointOfLane(Point cursorPointOnCanvas)
        {
            startWorldPoint = startWorldPoint
                + this.GetVectorOfMoveOfPointIfItIsBeingDragged(cursorPointOnCanvas
                                                                , isStartPointBeingDragged);
            endWorldPoint = endWorldPoint
                + this.GetVectorOfMoveOfPointIfItIsBeingDragged(cursorPointOnCanvas
                                                                , isEndPointBeingDragged);
            RenderBuildingLane(cursorPointOnCanvas);
        }

        /// <summary>
        /// Converts the pixel motion since the last step into meters. For example, a 10-pixel move
        /// at 5 pixels per meter gives 2 meters. The reference only advances for a dragged point.
        /// </summary>
        protected Vector GetVectorOfMoveOfPointIfItIsBeingDragged(Point cursorPointOnCanvas
                , bool isBeingDragged)
        {
            if (isBeingDragged)
            {
                Vector delta = (cursorPointOnCanvas - previousReferencePointForDragging)
                                    / this.PixelsPerMeter;
                previousReferencePointForDragging = cursorPointOnCanvas;
                return delta;
            }
            return new Vector();
        }

        internal virtual void InitializeDraggingModeOfAPointIfAnyIsNear(
            Point cursorPointOnCanvas
            )
        {
            // Reads both points' values, so start and end must be set before a drag can begin.
            var squaredDistances = GetSquaredDistancesOfCanvasPointToWorldLanePoints(
                                                                      cursorPointOnCanvas);
            SetPointToDraggingModeIfCursorIsNearAndDragging(
                ref isStartPointBeingDragged
                , cursorPointOnCanvas
                , squaredDistances[LanePoints.StartPoint]
                , squaredDistances
                );
            SetPointToDraggingModeIfCursorIsNearAndDragging(
                ref isEndPointBeingDragged
                , cursorPointOnCanvas
                , squaredDistances[LanePoints.EndPoint]
                , squaredDistances
                );
        }

        protected void SetPointToDraggingModeIfCursorIsNearAndDragging(
            ref bool pointIsInDraggingMode
            , Point cursorPointOnCanvas
            , double squaredDistanceOfWorldPointFromCanvasPoint
            , IList<double> squaredDistancesOfRemainingWorldPointsFromCanvasPoint)
        {
            // The comparison is strict, so a cursor exactly 4 pixels away does not grab the point.
            // The list includes this point's own distance, which is why >= is used; a tie with
            // another point flags both.
            if (squaredDistanceOfWorldPointFromCanvasPoint < DraggingCircleRadiusSquared)
            {
                if (squaredDistancesOfRemainingWorldPointsFromCanvasPoint
                    .All(i => i >= squaredDistanceOfWorldPointFromCanvasPoint))
                {
                    pointIsInDraggingMode = true;
                    previousReferencePointForDragging = cursorPointOnCanvas;
                    this.RenderBuildingLane(cursorPointOnCanvas);
                }
            }
        }

        protected virtual IList<double> GetSquaredDistancesOfCanvasPointToWorldLanePoints(
            Point cursorPointOnCanvasPoint)
        {
            return new List<double>
            {
                (cursorPointOnCanvasPoint
                    -this.TransformRealWorldPoint(startWorldPoint.Value))
                    .LengthSquared,

                (cursorPointOnCanvasPoint
                    -this.TransformRealWorldPoint(endWorldPoint.Value))
                    .LengthSquared
            };
        }

        /// <summary>
        /// Copies start, end and the last cursor position into this renderer. Dragging flags, zoom
        /// and pan are not copied.
        /// </summary>
        internal void TransferPoints(LaneBuildingRenderer previousLaneBuildingRenderer)
        {
            this.startWorldPoint = previousLaneBuildingRenderer.startWorldPoint;
            this.endWorldPoint = previousLaneBuildingRenderer.EndWorldPoint;
            this.lastCursorPointOnCanvas = previousLaneBuildingRenderer.lastCursorPointOnCanvas;
        }
    }
}
