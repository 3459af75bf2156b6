/*
 * Handles one step row in the macro editor, which has a delay button, a hold button and a delete
 * button. The selected step lives in the editor's stepIndex, which every row shares. Clicking
 * delay or hold stores this row's Tag there and collapses the highlights and arrows of the other
 * rows. It then shows this row's border and arrow, hides the editor's save, clear and close
 * buttons, and opens the number pad with focus moved into it. Focus handlers redraw highlights
 * from stepIndex and DataCenter.editIndex, so those values must be set before focus moves. Delete
 * removes this row's step from macroKeySteps and has the editor rebuild the rows.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Markup;

namespace UC_ControlMode
{
    /// <summary>
    /// UC_MacroStep.xaml
    /// </summary>
    public partial class UC_MacroStep : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UC_MacroStep" /> class.
        /// </summary>
        public UC_MacroStep()
        {
            InitializeComponent();
        }

        /// <summary>
        /// When this row is selected, its delay border shows and its hold border hides. Every
        /// unselected row, including this one, loses its highlights.
        /// </summary>
        private void _Button_GotFocus(object sender, RoutedEventArgs e)
        {
            if (DataCenter._MacroEditor.stepIndex == Convert.ToInt32(Tag))
            {
                Delay_Thickness.Visibility = Visibility.Visible;
                Hold_Thickness.Visibility = Visibility.Collapsed;
            }
            // (int)usc.Tag unboxes, so each row's Tag must hold a boxed int. A string Tag would
            // throw here, though Convert.ToInt32 elsewhere would accept it.
            foreach (UC_MacroStep usc in DataCenter._MacroEditor.Stack_MacroStep_Content.Children)
            {
                if (DataCenter._MacroEditor.stepIndex != (int)usc.Tag)
                {
                    usc.Delay_Thickness.Visibility = Visibility.Collapsed;
                    usc.Hold_Thickness.Visibility = Visibility.Collapsed;
                    usc._Arrow.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Clears only when no step is selected (-1), so the selected row keeps its border while
        /// focus moves into the number pad.
        /// </summary>
        private void _Button_LostFocus(object sender, RoutedEventArgs e)
        {
            if (DataCenter._MacroEditor.stepIndex == -1)
            {
                Delay_Thickness.Visibility = Visibility.Collapsed;
                Hold_Thickness.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Selects this row for delay editing. stepIndex is written first so the focus handlers
        /// that fire next see the new selection.
        /// </summary>
        private void _Button_Click(object sender, RoutedEventArgs e)
        {
            DataCenter._MacroEditor.stepIndex = Convert.ToInt32(Tag);
            // With a negative Tag the other rows are left as they are, but this row is still
            // highlighted below.
            if (DataCenter._MacroEditor.stepIndex >= 0)
            {
                foreach (UC_MacroStep usc in DataCenter._MacroEditor.Stack_MacroStep_Content.Children)
                {
                    if ((int)usc.Tag != DataCenter._MacroEditor.stepIndex)
                    {
                        usc.Delay_Thickness.Visibility = Visibility.Collapsed;
                        usc.Hold_Thickness.Visibility = Visibility.Collapsed;
                        usc._Arrow.Visibility = Visibility.Collapsed;
                    }
                }
            }
            Delay_Thickness.Visibility = Visibility.Visible;
            _Arrow.Visibility = Visibility.Visible;
            DataCenter._MacroEditor.bt_Macro_Save.Visibility = Visibility.Collapsed;
            DataCenter._MacroEditor.bt_Macro_Clear.Visibility = Visibility.Collapsed;
            DataCenter._MacroEditor.bt_icon_X.Visibility = Visibility.Collapsed;
            DataCenter._MacroEditor.bt_Save.Visibility = Visibility.Collapsed;
            DataCenter._MacroEditor.grid_NumberPad.Visibility = Visibility.Visible;
            // Asks for focus traversal in the Next direction from the pad grid, so keyboard input
            // continues in the pad instead of on this row.
            DataCenter._MacroEditor.grid_NumberPad.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        private void _Delete_GotFocus(object sender, RoutedEventArgs e)
        {
            // Clears every row's highlights only when no profile is being edited and no step is
            // selected.
            if (DataCenter.editIndex < 0 && DataCenter._MacroEditor.stepIndex < 0)
            {
                foreach (UC_MacroStep usc in DataCenter._MacroEditor.Stack_MacroStep_Content.Children)
                {
                    usc.Delay_Thickness.Visibility = Visibility.Collapsed;
                    usc.Hold_Thickness.Visibility = Visibility.Collapsed;
                    usc._Arrow.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Uses the same condition as _Delete_GotFocus but clears only this row.
        /// </summary>
        private void _Delete_LostFocus(object sender, RoutedEventArgs e)
        {
            if (DataCenter.editIndex < 0 && DataCenter._MacroEditor.stepIndex < 0)
            {
                Delay_Thickness.Visibility = Visibility.Collapsed;
                Hold_Thickness.Visibility = Visibility.Collapsed;
                _Arrow.Visibility = Visibility.Collapsed;
            }
        }

        private void _Delete_Click(object sender, RoutedEventArgs e)
        {
            // Closes an open number pad first, so a pending edit is not left showing after the
            // list is rebuilt.
            if (DataCenter._MacroEditor.grid_NumberPad.Visibility == Visibility.Visible)
            {
                DataCenter._MacroEditor.grid_NumberPad.Visibility = Visibility.Collapsed;
            }

            // The Count check skips removal on an empty list. RemoveAt still throws if Tag is not
            // below Count. With 3 steps, Tag 1 removes the second step and leaves 2 rows after
            // RefreshStepDisplay.
            if (DataCenter._MacroEditor.macroKeySteps.Count > 0)
            {
                DataCenter.deleteIndex = Convert.ToInt32(Tag);
                if (DataCenter.deleteIndex >= 0)
                {
                    DataCenter._MacroEditor.macroKeySteps.RemoveAt(DataCenter.deleteIndex);
                    DataCenter._MacroEditor.RefreshStepDisplay();
                }
            }
        }

        /// <summary>
        /// The event is not marked handled, so default arrow navigation runs first. The
        /// Render-priority callback then moves focus to Save, overriding wherever that navigation
        /// landed.
        /// </summary>
        private void _Delete_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Right)
            {
                Dispatcher.BeginInvoke((System.Action)(() =>
                {
                    DataCenter._MacroEditor.bt_Macro_Save.Focus();
                }), DispatcherPriority.Render, null);
            }
        }

        /// <summary>
        /// Mirrors _Button_GotFocus for the hold border. It leaves other rows' arrows visible.
        /// </summary>
        private void Hold_Button_GotFocus(object sender, RoutedEventArgs e)
        {
            if (DataCenter._MacroEditor.stepIndex == Convert.ToInt32(Tag))
            {
                Delay_Thickness.Visibility = Visibility.Collapsed;
                Hold_Thickness.Visibility = Visibility.Visible;
            }
            foreach (UC_MacroStep usc in DataCenter._MacroEditor.Stack_MacroStep_Content.Children)
            {
                if (DataCenter._MacroEditor.stepIndex != (int)usc.Tag)
                {
                    usc.Delay_Thickness.Visibility = Visibility.Collapsed;
                    usc.Hold_Thickness.Visibility = Visibility.Collapsed;
                }
            }
        }

        /// <summary>
        /// Unlike _Button_LostFocus, this handler also hides the arrow when no step is selected.
        /// </summary>
        private void Hold_Button_LostFocus(object sender, RoutedEventArgs e)
        {
            if (DataCenter._MacroEditor.stepIndex == -1)
            {
                Delay_Thickness.Visibility = Visibility.Collapsed;
                Hold_Thickness.Visibility = Visibility.Collapsed;
                _Arrow.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Same selection steps as _Button_Click, but it shows the hold border instead of the delay
        /// border.
        /// </summary>
        private void Hold_Button_Click(object sender, RoutedEventArgs e)
        {
            DataCenter._MacroEditor.stepIndex = Convert.ToInt32(Tag);
            if (DataCenter._MacroEditor.stepIndex >= 0)
            {
                foreach (UC_MacroStep usc in DataCenter._MacroEditor.Stack_MacroStep_Content.Children)
                {
                    if ((int)usc.Tag != DataCenter._MacroEditor.stepIndex)
                    {
                        usc.Delay_Thickness.Visibility = Visibility.Collapsed;
                        usc.Hold_Thickness.Visibility = Visibility.Collapsed;
                        usc._Arrow.Visibility = Visibility.Collapsed;
                    }
                }
            }
            Hold_Thickness.Visibility = Visibility.Visible;
            _Arrow.Visibility = Visibility.Visible;
            DataCenter._MacroEditor.bt_Macro_Save.Visibility = Visibility.Collapsed;
            DataCenter._MacroEditor.bt_Macro_Clear.Visibility = Visibility.Collapsed;
            DataCenter._MacroEditor.bt_icon_X.Visibility = Visibility.Collapsed;
            DataCenter._MacroEditor.bt_Save.Visibility = Visibility.Collapsed;
            DataCenter._MacroEditor.grid_NumberPad.Visibility = Visibility.Visible;
            DataCenter._MacroEditor.grid_NumberPad.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }
    }
}
