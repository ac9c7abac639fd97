/*
 * Keeps an owned window from being dragged outside its owner's bounds. The attached
 * ConstrainLocation property hooks LocationChanged when it is set to true and unhooks it when set
 * to false. On each move, the handler reads both windows' positions from Window's non-public
 * _actualLeft and _actualTop fields by reflection. It then sets the child's Left and Top so its
 * edges stay within the owner's rectangle. Windows with no owner, or whose owner is minimized, are
 * left where they are.
 */
using System;
using System.Reflection;
using System.Windows;
using CSharpUtils.CrashHandlerUtil;

namespace QuaneVik.Dialogs.DialogConstraints
{
    public static class WindowLocationConstraint
    {
        #region ConstrainLocation
        /// <summary>
        /// Defaults to false, so no window is constrained until it sets the property. On targets
        /// that are not a Window, the change callback does nothing.
        /// </summary>
        public static readonly DependencyProperty ConstrainLocationProperty =
            DependencyProperty.RegisterAttached("ConstrainLocation", typeof(bool), typeof(WindowLocationConstraint), new PropertyMetadata(false, OnConstrainLocationChanged));

        public static bool GetConstrainLocation(DependencyObject obj)
            => (bool)obj.GetValue(ConstrainLocationProperty);

        public static void SetConstrainLocation(DependencyObject obj, bool value)
            => obj.SetValue(ConstrainLocationProperty, value);

        private static void OnConstrainLocationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is Window window)
                if ((bool)e.NewValue)
                    window.LocationChanged += OnLocationChanged;
                else
                    window.LocationChanged -= OnLocationChanged;
        }

        private static void OnLocationChanged(object sender, EventArgs e)
        {
            Window window = sender as Window;
            if (window is null)
            {
                return;
            }

            Window owner = window.Owner;
            if (owner is null || owner.WindowState == WindowState.Minimized)
            {
                return;
            }

            // Positions come from Window's non-public fields, looked up by reflection and read for
            // both the owner and the child.
            FieldInfo fLeft = typeof(Window).GetField("_actualLeft", BindingFlags.Instance | BindingFlags.NonPublic);
            FieldInfo fTop = typeof(Window).GetField("_actualTop", BindingFlags.Instance | BindingFlags.NonPublic);

            double parentLeft = (double)fLeft.GetValue(owner);
            double parentTop = (double)fTop.GetValue(owner);
            double parentRight = parentLeft + owner.ActualWidth;
            double parentBottom = parentTop + owner.ActualHeight;

            double left = (double)fLeft.GetValue(window);
            double top = (double)fTop.GetValue(window);
            double right = left + window.ActualWidth;
            double bottom = top + window.ActualHeight;

            // The left and top edges are clamped first. A child at left 50 under an owner at left
            // 100 is moved to 100.
            if (left > parentLeft)
            {
                window.Left = left;
            }
            else
            {
                window.Left = parentLeft;
            }

            if (top > parentTop)
            {
                window.Top = top;
            }
            else
            {
                window.Top = parentTop;
            }
            // The right and bottom checks run last and override the earlier steps. Take an owner
            // at left 100 and width 800, so its right edge is 900. A 300-wide child at left 700
            // reaches 1000, so it is moved to Left = 900 - 300 = 600. If the child is wider than
            // the owner, this rule wins, and the child's left edge ends up left of the owner's
            // left edge.
            if (right > parentRight)
            {
                window.Left = parentRight - window.ActualWidth;
            }
            // Vertical counterpart of the right-edge rule: the bottom edge is pulled back to the
            // owner's bottom edge.
            if (bottom > parentBottom)
            {
                window.Top = parentBottom - window.ActualHeight;
            }
        }
        #endregion
    }
}
