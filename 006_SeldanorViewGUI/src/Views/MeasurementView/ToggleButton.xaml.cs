/*
 * A two-segment switch between a Grid mode, shown by the number segment, and a List mode. Each
 * segment is drawn with separate active, inactive, hover and pressed borders, whose Visibility the
 * mouse handlers toggle. Hover and press change looks only while a segment is not active.
 * Releasing the left button over a pressed segment makes it active and resets the other segment to
 * inactive. The mode is then recorded in SelectedState and passed to SelectExecuted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Seldanor.View.GUI.Views.MeasurementView
{
    /// <summary>
    /// Interaction logic for ToggleButton.xaml
    /// </summary>
    public partial class ToggleButton : UserControl
    {
        /// <summary>
        /// A single delegate, invoked after SelectedState is updated and only for selections made
        /// with the mouse.
        /// </summary>
        public Action<ToggleState> SelectExecuted;

        public ToggleButton()
        {
            InitializeComponent();
	    // Only the state value is set here; no border visibility changes.
	    SelectedState = ToggleState.List;
        }

        #region Properties

        /// <summary>
        /// Setting this directly changes no border and invokes no callback.
        /// </summary>
        public ToggleState SelectedState { get; set; }

        #endregion

        #region Methods

        private void OnMouseEnterNumberButton(object sender, MouseEventArgs mouseEventArgs)
        {
            // An active segment ignores hover, so its active border stays uncovered.
            if (numberBorderActive.Visibility == Visibility.Visible) return;
            numberBorderHover.Visibility = Visibility.Visible;
            numberBorderInactive.Visibility = Visibility.Hidden;
        }

        private void OnMouseLeaveNumberButton(object sender, MouseEventArgs mouseEventArgs)
        {
            if (numberBorderActive.Visibility == Visibility.Visible) return;
            numberBorderHover.Visibility = Visibility.Hidden;
            numberBorderInactive.Visibility = Visibility.Visible;
        }

        private void OnMouseLeftButtonDownNumberButton(object sender, MouseEventArgs mouseEventArgs)
        {
            // A press swaps hover for the pressed border; the leave handler does not hide the
            // pressed border.
            if (numberBorderActive.Visibility == Visibility.Visible) return;
            numberBorderHover.Visibility = Visibility.Hidden;
            numberBorderDown.Visibility = Visibility.Visible;
        }

        private void OnMouseLeftButtonUpNumberButton(object sender, MouseEventArgs mouseEventArgs)
        {
            // The selection commits only if this segment shows its pressed border from a press and
            // is not already active.
            if (numberBorderActive.Visibility == Visibility.Visible || 
                numberBorderDown.Visibility != Visibility.Visible) return;
            
            numberBorderActive.Visibility = Visibility.Visible;
            numberBorderHover.Visibility = Visibility.Hidden;
            numberBorderDown.Visibility = Visibility.Hidden;

            // The list segment returns to inactive, so only the number segment shows as active.
            listBorderActive.Visibility = Visibility.Hidden;
            listBorderInactive.Visibility = Visibility.Visible;

            SelectedState = ToggleState.Grid;

            // Grid is passed after the state is stored, so a handler reading SelectedState sees
            // the new mode.
            if (SelectExecuted != null) SelectExecuted(ToggleState.Grid);
        }

        private void OnMouseEnterListButton(object sender, MouseEventArgs mouseEventArgs)
        {
            if (listBorderActive.Visibility == Visibility.Visible) return;
            listBorderHover.Visibility = Visibility.Visible;
            listBorderInactive.Visibility = Visibility.Hidden;
        }

        private void OnMouseLeaveListButton(object sender, MouseEventArgs mouseEventArgs)
        {
            if (listBorderActive.Visibility == Visibility.Visible) return;
            listBorderHover.Visibility = Visibility.Hidden;
            listBorderInactive.Visibility = Visibility.Visible;
        }

        private void OnMouseLeftButtonDownListButton(object sender, MouseEventArgs mouseEventArgs)
        {
            if (listBorderActive.Visibility == Visibility.Visible) return;
            listBorderHover.Visibility = Visibility.Hidden;
            listBorderDown.Visibility = Visibility.Visible;
        }

        private void OnMouseLeftButtonUpListButton(object sender, MouseEventArgs mouseEventArgs)
        {
            // Mirrors the number segment: List commits only after a press on this segment while it
            // is inactive.
            if (listBorderActive.Visibility == Visibility.Visible ||
                listBorderDown.Visibility != Visibility.Visible) return;

            listBorderActive.Visibility = Visibility.Visible;
            listBorderHover.Visibility = Visibility.Hidden;
            listBorderDown.Visibility = Visibility.Hidden;

            // The number segment returns to inactive, so only the list segment shows as active.
            numberBorderActive.Visibility = Visibility.Hidden;
            numberBorderInactive.Visibility = Visibility.Visible;

            SelectedState = ToggleState.List;

            if (SelectExecuted != null) SelectExecuted(ToggleState.List);
        }

        #endregion
    }
}
