// Stand-in for GongSolutions.Wpf.DragDrop (gong-wpf-dragdrop), which no registry serves: the drop-target contract
// (IDropTarget, IDropInfo), the adorner base and the attached properties the project's views set, carried out with
// WPF's own drag and drop. Only the members the project calls.
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropInfo
    {
        object Data { get; }
        Type DropTargetAdorner { get; set; }
        DragDropEffects Effects { get; set; }
    }

    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    public abstract class DropTargetAdorner : Adorner
    {
        protected DropTargetAdorner(UIElement adornedElement, IDropInfo dropInfo) : base(adornedElement)
        {
            IsHitTestVisible = false;
        }
    }

    public class DropTargetHighlightAdorner : DropTargetAdorner
    {
        public DropTargetHighlightAdorner(UIElement adornedElement, IDropInfo dropInfo) : base(adornedElement, dropInfo)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(null, new Pen(SystemColors.HighlightBrush, 2), new Rect(AdornedElement.RenderSize));
        }
    }

    public static class DropTargetAdorners
    {
        public static Type Highlight => typeof(DropTargetHighlightAdorner);
    }

    internal class DropInfo : IDropInfo
    {
        public DropInfo(object data)
        {
            Data = data;
        }

        public object Data { get; }
        public Type DropTargetAdorner { get; set; }
        public DragDropEffects Effects { get; set; } = DragDropEffects.None;
    }

    /// <summary>
    /// The attached properties: an item of a drag source (its TreeViewItem / ListBoxItem's data) is dragged with WPF's
    /// drag and drop; a drop target hands it to its DropHandler (or to its DataContext when that is an IDropTarget)
    /// </summary>
    public static class DragDrop
    {
        private const string Format = "GongSolutions.Wpf.DragDrop";

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

        public static bool GetIsDragSource(UIElement target) => (bool)target.GetValue(IsDragSourceProperty);
        public static void SetIsDragSource(UIElement target, bool value) => target.SetValue(IsDragSourceProperty, value);

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

        public static bool GetIsDropTarget(UIElement target) => (bool)target.GetValue(IsDropTargetProperty);
        public static void SetIsDropTarget(UIElement target, bool value) => target.SetValue(IsDropTargetProperty, value);

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop), new PropertyMetadata(null));

        public static IDropTarget GetDropHandler(UIElement target) => (IDropTarget)target.GetValue(DropHandlerProperty);
        public static void SetDropHandler(UIElement target, IDropTarget value) => target.SetValue(DropHandlerProperty, value);

        private static readonly DependencyProperty DragStartProperty = DependencyProperty.RegisterAttached(
            "DragStart", typeof(Point?), typeof(DragDrop), new PropertyMetadata(null));

        private static readonly DependencyProperty AdornerProperty = DependencyProperty.RegisterAttached(
            "Adorner", typeof(Adorner), typeof(DragDrop), new PropertyMetadata(null));

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement element))
                return;
            element.PreviewMouseLeftButtonDown -= SourceOnMouseDown;
            element.PreviewMouseMove -= SourceOnMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += SourceOnMouseDown;
                element.PreviewMouseMove += SourceOnMouseMove;
            }
        }

        private static void SourceOnMouseDown(object sender, MouseButtonEventArgs e)
        {
            var element = (UIElement)sender;
            element.SetValue(DragStartProperty, (Point?)e.GetPosition(element));
        }

        private static void SourceOnMouseMove(object sender, MouseEventArgs e)
        {
            var element = (UIElement)sender;
            var start = (Point?)element.GetValue(DragStartProperty);
            if (start == null || e.LeftButton != MouseButtonState.Pressed)
            {
                element.SetValue(DragStartProperty, null);
                return;
            }

            var delta = e.GetPosition(element) - start.Value;
            if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance &&
                Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            element.SetValue(DragStartProperty, null);
            var data = ItemData(e.OriginalSource as DependencyObject, element);
            if (data != null)
                System.Windows.DragDrop.DoDragDrop(element, new DataObject(Format, data), DragDropEffects.Copy | DragDropEffects.Move);
        }

        /// <summary>
        /// Only a TreeViewItem or ListBoxItem (ListViewItem included) between the pressed element
        /// and the source yields data in this stub, so a DataGrid row starts no drag here, unlike
        /// GongSolutions, which finds the item container of any ItemsControl.
        /// </summary>
        private static object ItemData(DependencyObject source, UIElement root)
        {
            for (var current = source; current != null && !ReferenceEquals(current, root);
                 current = current is Visual ? VisualTreeHelper.GetParent(current) : LogicalTreeHelper.GetParent(current))
            {
                if (current is System.Windows.Controls.TreeViewItem || current is System.Windows.Controls.ListBoxItem)
                    return ((FrameworkElement)current).DataContext;
            }

            return null;
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement element))
                return;
            element.DragOver -= TargetOnDragOver;
            element.DragLeave -= TargetOnDragLeave;
            element.Drop -= TargetOnDrop;
            element.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                element.DragOver += TargetOnDragOver;
                element.DragLeave += TargetOnDragLeave;
                element.Drop += TargetOnDrop;
            }
        }

        /// <summary>
        /// With no DropHandler and a DataContext that is not an IDropTarget, a drop is ignored in
        /// this stub, unlike GongSolutions, which falls back to its default drop handler that
        /// inserts the dragged item into the target's collection.
        /// </summary>
        private static IDropTarget Handler(UIElement element) =>
            GetDropHandler(element) ?? (element as FrameworkElement)?.DataContext as IDropTarget;

        private static void TargetOnDragOver(object sender, DragEventArgs e)
        {
            var element = (UIElement)sender;
            var handler = Handler(element);
            var info = new DropInfo(e.Data.GetData(Format));
            if (handler != null && info.Data != null)
                handler.DragOver(info);
            if (info.Effects == DragDropEffects.None)
                return; // an enclosing drop target may take it
            e.Effects = info.Effects;
            e.Handled = true;

            if (element.GetValue(AdornerProperty) == null && info.DropTargetAdorner != null)
            {
                var layer = AdornerLayer.GetAdornerLayer(element);
                if (layer != null && Activator.CreateInstance(info.DropTargetAdorner, element, info) is Adorner adorner)
                {
                    layer.Add(adorner);
                    element.SetValue(AdornerProperty, adorner);
                }
            }
        }

        private static void TargetOnDragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner((UIElement)sender);
        }

        private static void TargetOnDrop(object sender, DragEventArgs e)
        {
            var element = (UIElement)sender;
            RemoveAdorner(element);
            var handler = Handler(element);
            var info = new DropInfo(e.Data.GetData(Format));
            if (handler == null || info.Data == null)
                return;
            handler.DragOver(info);
            if (info.Effects == DragDropEffects.None)
                return; // an enclosing drop target may take it
            handler.Drop(info);
            e.Handled = true;
        }

        private static void RemoveAdorner(UIElement element)
        {
            if (element.GetValue(AdornerProperty) is Adorner adorner)
            {
                AdornerLayer.GetAdornerLayer(element)?.Remove(adorner);
                element.SetValue(AdornerProperty, null);
            }
        }
    }
}
