/*
 * Adds an attached IsHidden property that hides an element only inside a visual designer. There,
 * true applies a zero-size ScaleTransform and false clears RenderTransform. Outside design mode a
 * change does nothing, so the element renders normally.
 */
using System.Windows;
using System.ComponentModel;
using System.Windows.Media;


namespace Jaldalix._3DMaker.Helpers
{
    static class DesignModeTool
    {
        public static readonly DependencyProperty IsHiddenProperty =
                DependencyProperty.RegisterAttached("IsHidden", typeof(bool), typeof(DesignModeTool),
                new FrameworkPropertyMetadata(false, OnIsHiddenChanged));

        public static void SetIsHidden(FrameworkElement element, bool value)
        {
            element.SetValue(IsHiddenProperty, value);
        }

        public static bool GetIsHidden(FrameworkElement element)
        {
            return (bool)element.GetValue(IsHiddenProperty);
        }

        private static void OnIsHiddenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!DesignerProperties.GetIsInDesignMode(d)) return;
            var element = (FrameworkElement) d;
            // Assigning RenderTransform here replaces any transform already set on the element.
            element.RenderTransform = (bool) e.NewValue ? new ScaleTransform(0, 0) : null;   
        }
    }
}
