// Stand-in for Infragistics.Windows.DockManager.SplitPane of the third-party WPF docking controls:
// the content panes docked on one side of the dock manager. Its ContentPane children are laid out
// as in a DockPanel (the last one fills); a grip on the inner edge resizes it, and it collapses
// while none of its content panes is visible.
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Infragistics.Windows.DockManager
{
    public class SplitPane : DockPanel
    {
        public static readonly DependencyProperty ExtentProperty =
            DependencyProperty.Register("Extent", typeof(double), typeof(SplitPane),
                new FrameworkPropertyMetadata(200.0, OnExtentChanged));

        private static readonly DependencyPropertyDescriptor VisibilityDescriptor =
            DependencyPropertyDescriptor.FromProperty(VisibilityProperty, typeof(UIElement));

        /// <summary>
        /// The width of a pane docked left or right, the height of one docked top or bottom.
        /// </summary>
        public double Extent
        {
            get { return (double)GetValue(ExtentProperty); }
            set { SetValue(ExtentProperty, value); }
        }

        private bool IsHorizontal
        {
            get { return XamDockManager.GetInitialLocation(this) == PaneLocation.DockedLeft; }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // The grip sits on the edge that faces the documents.
            var grip = new Thumb();
            if (IsHorizontal)
            {
                grip.Width = 4;
                grip.Cursor = Cursors.SizeWE;
                SetDock(grip, Dock.Right);
            }
            else
            {
                grip.Height = 4;
                grip.Cursor = Cursors.SizeNS;
                SetDock(grip, Dock.Top);
            }
            grip.DragDelta += OnGripDragDelta;
            Children.Insert(0, grip);

            foreach (ContentPane pane in Children.OfType<ContentPane>())
            {
                VisibilityDescriptor.AddValueChanged(pane, (sender, args) => UpdateVisibility());
            }
            ApplyExtent();
            UpdateVisibility();
        }

        private void OnGripDragDelta(object sender, DragDeltaEventArgs e)
        {
            switch (XamDockManager.GetInitialLocation(this))
            {
                case PaneLocation.DockedLeft: Extent = Math.Max(20, ActualWidth + e.HorizontalChange); break;
                default: Extent = Math.Max(20, ActualHeight - e.VerticalChange); break;
            }
        }

        private static void OnExtentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SplitPane)d).ApplyExtent();
        }

        private void ApplyExtent()
        {
            if (IsHorizontal)
                Width = Extent;
            else
                Height = Extent;
        }

        private void UpdateVisibility()
        {
            Visibility = Children.OfType<ContentPane>().Any(p => p.Visibility == Visibility.Visible)
                ? Visibility.Visible
                : Visibility.Collapsed;
        }
    }
}
