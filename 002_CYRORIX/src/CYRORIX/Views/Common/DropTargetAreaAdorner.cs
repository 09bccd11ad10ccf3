using System.Windows;
using System.Windows.Media;
using GongSolutions.Wpf.DragDrop;

namespace CYRORIX.Views.Common
{
    /// <summary>Marks the whole drop target (e.g. the logs area a log file is dropped on) with a dashed frame</summary>
    public class DropTargetAreaAdorner : DropTargetAdorner
    {
        public DropTargetAreaAdorner(UIElement adornedElement, IDropInfo dropInfo) : base(adornedElement, dropInfo)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var pen = new Pen(SystemColors.HighlightBrush, 2) { DashStyle = DashStyles.Dash };
            var brush = new SolidColorBrush(SystemColors.HighlightColor) { Opacity = 0.1 };
            drawingContext.DrawRectangle(brush, pen, new Rect(AdornedElement.RenderSize));
        }
    }
}
