/*
 * Hosts DrawingVisuals directly as the canvas's visual children, avoiding the cost of one
 * UIElement per drawn shape.
 */
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Controls;


namespace Microscopic_Traffic_Simulator.Views.MainWindowView
{
    /// <summary>
    /// creates a canvas as a container for DrawingVisuals for better efficiency
    /// </summary>
    class TopologyCanvas : Canvas
    {
        private List<DrawingVisual> visuals = new List<DrawingVisual>();

        protected override int VisualChildrenCount
        {
            get { return visuals.Count; }
        }

        /// <summary>
        /// Indexes the same list that VisualChildrenCount counts, so WPF renders each created
        /// visual.
        /// </summary>
        protected override Visual GetVisualChild(int index)
        {
            return visuals[index];
        }

        internal DrawingVisual CreateNewVisual()
        {
            DrawingVisual visual = new DrawingVisual();
            visuals.Add(visual);
            // Registering the visual as a child as well as listing it is needed for it to be
            // rendered and hit-tested.
            this.AddVisualChild(visual);
            return visual;
        }
    }
}
