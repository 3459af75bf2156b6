/*
 * Handles the three buttons on one macro profile row. Assign, Delete and Macro each take the row
 * index from Tag into DataCenter.editIndex and tell the main UI to block control mode changes.
 * Each then opens a modal window (settings, delete or editor), clears its shared reference when
 * the window closes, restores control mode changes and redraws the macro list. Assign and Delete
 * then queue a callback that puts focus back on an Assign button in the redrawn list, or on Create
 * when the list is empty, and reset editIndex to -1. Key handlers keep arrow navigation at the
 * list's edges.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Text;
using System.Windows.Markup;

namespace UC_ControlMode
{
    /// <summary>
    /// UC_MacroProfile.xaml
    /// </summary>
    public partial class UC_MacroProfile : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UC_MacroProfile" /> class.
        /// </summary>
        public UC_MacroProfile()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ShowDialog blocks until the window closes, so every line after it runs only once the
        /// dialog is done, inside the Block/Restore message pair.
        /// </summary>
        private void Bt_Assign_Click(object sender, RoutedEventArgs e)
        {
            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("BlockChangingControlMode"));
            // editIndex is shared state: it stays at this row's index until the deferred callback
            // below resets it. Convert.ToInt32 accepts a string or numeric Tag.
            DataCenter.editIndex = Convert.ToInt32(Tag);
            DataCenter._MacroSettings = new Window_MacroSettings();
            DataCenter._MacroSettings.Owner = Window.GetWindow(this);
            DataCenter._MacroSettings.Closed += Window_MacroSettings_Closed;
            DataCenter._MacroSettings.ShowDialog();
            // Clearing the shared reference once the dialog has returned marks that no settings
            // window is open.
            DataCenter._MacroSettings = null;
            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("RestoreChangingControlMode"));
            // Focus is chosen afterwards from the list's current children, not from this control.
            DataCenter._UC_Macro.RefreshDisplay();
            // Queued on the dispatcher, so it runs after this handler returns, behind the redraw
            // requested just above.
            Dispatcher.BeginInvoke((System.Action)(() =>
            {
                if (DataCenter._UC_Macro != null)
                {
                    if (DataCenter._UC_Macro.Stack_MacroProfile_Content != null && DataCenter._UC_Macro.Stack_MacroProfile_Content.Children.Count > 0)
                    {
                        // Clamps an out-of-range index to the last row. With 3 rows, an editIndex
                        // of 3 or -1 becomes 2.
                        if (DataCenter.editIndex < 0 || DataCenter.editIndex >= DataCenter._UC_Macro.Stack_MacroProfile_Content.Children.Count)
                        {
                            DataCenter.editIndex = DataCenter._UC_Macro.Stack_MacroProfile_Content.Children.Count - 1;
                        }
                        ((UC_MacroProfile)DataCenter._UC_Macro.Stack_MacroProfile_Content.Children[DataCenter.editIndex]).bt_Assign.Focus();
                    }
                    else if (DataCenter._UC_Macro.grid_Create.Visibility == Visibility.Visible)
                    {
                        // Reached only when the list is empty or missing and the create panel is
                        // showing.
                        DataCenter._UC_Macro.bt_Create.Focus();
                    }
                }
                // UC_MacroStep's delete-focus handlers test editIndex < 0, so leaving it set would
                // stop them clearing highlights.
                DataCenter.editIndex = -1;
            }), DispatcherPriority.Render, null);
        }

        /// <summary>
        /// Follows the same sequence as Bt_Assign_Click but opens the delete window.
        /// </summary>
        private void Bt_Delete_Click(object sender, RoutedEventArgs e)
        {
            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("BlockChangingControlMode"));
            DataCenter.editIndex = Convert.ToInt32(Tag);
            DataCenter._MacroDelete = new Window_MacroDelete();
            DataCenter._MacroDelete.Owner = Window.GetWindow(this);
            DataCenter._MacroDelete.Closed += Window_MacroDelete_Closed;
            DataCenter._MacroDelete.ShowDialog();
            DataCenter._MacroDelete = null;
            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("RestoreChangingControlMode"));
            DataCenter._UC_Macro.RefreshDisplay();
            Dispatcher.BeginInvoke((System.Action)(() =>
            {
                if (DataCenter._UC_Macro != null)
                {
                    if (DataCenter._UC_Macro.Stack_MacroProfile_Content != null && DataCenter._UC_Macro.Stack_MacroProfile_Content.Children.Count > 0)
                    {
                        if (DataCenter.editIndex < 0 || DataCenter.editIndex >= DataCenter._UC_Macro.Stack_MacroProfile_Content.Children.Count)
                        {
                            // After a deletion the clamp moves focus to the new last row. With 3
                            // rows, deleting index 2 leaves 2 rows; editIndex 2 ≥ 2, so focus goes
                            // to row 1.
                            DataCenter.editIndex = DataCenter._UC_Macro.Stack_MacroProfile_Content.Children.Count - 1;
                        }
                        ((UC_MacroProfile)DataCenter._UC_Macro.Stack_MacroProfile_Content.Children[DataCenter.editIndex]).bt_Assign.Focus();
                    }
                    else if (DataCenter._UC_Macro.grid_Create.Visibility == Visibility.Visible)
                    {
                        DataCenter._UC_Macro.bt_Create.Focus();
                    }
                }
                DataCenter.editIndex = -1;
            }), DispatcherPriority.Render, null);
        }

        /// <summary>
        /// Unlike Assign and Delete, this path restores no focus and leaves editIndex at this row's
        /// index.
        /// </summary>
        private void Bt_Macro_Click(object sender, RoutedEventArgs e)
        {
            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("BlockChangingControlMode"));
            DataCenter.editIndex = Convert.ToInt32(Tag);
            DataCenter._MacroEditor = new Window_MacroEditor();
            DataCenter._MacroEditor.Owner = Window.GetWindow(this);
            DataCenter._MacroEditor.Closed += Window_MacroEditor_Closed;
            DataCenter._MacroEditor.ShowDialog();
            DataCenter._MacroEditor = null;
            SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("RestoreChangingControlMode"));
            DataCenter._UC_Macro.RefreshDisplay();
        }

        /// <summary>
        /// Subscribed before ShowDialog but has no body; all post-dialog work happens after
        /// ShowDialog returns.
        /// </summary>
        private void Window_MacroSettings_Closed(object sender, EventArgs e)
        {

        }

        private void Window_MacroDelete_Closed(object sender, EventArgs e)
        {

        }

        private void Window_MacroEditor_Closed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Left leaves the list for the macro menu button. Setting IsChecked to false and then true
        /// raises Checked again even if the button was already checked.
        /// </summary>
        private void Bt_Assign_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left)
            {
                DataCenter._KeyMappingSettingsV2.rb_Menu_Macro.Focus();
                DataCenter._KeyMappingSettingsV2.rb_Menu_Macro.IsChecked = false;
                DataCenter._KeyMappingSettingsV2.rb_Menu_Macro.IsChecked = true;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Up on row 0 jumps to the Add button. Down on the last row is marked handled, so focus
        /// stays put. With 4 profiles, only the row whose Tag is 3 stops Down.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                if (Convert.ToInt32(Tag) == 0)
                {
                    DataCenter._UC_Macro.bt_Add.Focus();
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.Down)
            {
                if (Convert.ToInt32(Tag) == (DataCenter.controlProfile.List_MacroProfile.Count - 1))
                {
                    e.Handled = true;
                }
            }
        }
    }
}
