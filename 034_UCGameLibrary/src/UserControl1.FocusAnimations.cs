/*
 * Drives the keyboard-driven focus animations of the game library control. The platform menu zooms
 * in and out with a highlight image, and Left/Right keys step that highlight across six platform
 * buttons. The game list switches between a focused and an unfocused layout. Keyboard-focus events
 * on the platform container and on the list container start these transitions, and every
 * transition builds a fresh Storyboard. The pieces share state through _isZoomedIn,
 * last_focusIndex, gPlatformFocusPosition, sb_lv_focus_changing and the
 * bActioning/bAnimationGLFocusChanging flags, which the completion handlers re-check because a
 * later call can reverse a transition before it ends.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;
using Newtonsoft.Json;
using SharedData;
using System.Collections.Specialized; // For NotifyCollectionChangedEventArgs
using System.Windows.Interop; // For WindowInteropHelper
using System.Windows.Threading; // For DispatcherTimer
using System.ServiceProcess; // For ServiceController
using System.Security.Principal; // For WindowsIdentity
using System.Net.NetworkInformation; // For NetworkInterface
using NamedPipeClientLib;

namespace UC_GameLibrary
{
    /// <summary>
    /// 遊戲庫使用者控制項。
    /// </summary>
    public partial class UserControl1 : UserControl
    {

        /// <summary>
        /// Zooming in fades btn_pf_zoomout to 0, fades grid_pf_zoomin and gl_pf_red_rec to 1, and
        /// slides the red rectangle onto the focused platform. Zooming out does the reverse and
        /// slides the rectangle back to its resting margin. All four animations share
        /// animation_timer as their duration.
        /// </summary>
        private void GamingPlatformAnimation(bool zoomIn)
        {
            // Repeated focus events asking for the current state would otherwise restart the
            // storyboard and re-run the visibility changes.
            if (_isZoomedIn == zoomIn) return; // Already in desired state
            // The flag is updated before anything animates, so the Completed handler of an older,
            // still running storyboard sees the new state and leaves visibility alone.
            _isZoomedIn = zoomIn;

            // These four instances are replaced in both branches below; only the variables carry
            // over.
            Storyboard storyboard = new Storyboard();
            DoubleAnimation daOut = new DoubleAnimation();
            DoubleAnimation daIn = new DoubleAnimation();
            DoubleAnimation daMiddle = new DoubleAnimation();
            ThicknessAnimation marginAnimation = new ThicknessAnimation();

            var gl_pf_red_rec = (Image)this.FindName("gl_pf_red_rec");
            // Resting margin of the red rectangle when the menu is zoomed out.
            int[] margins = { 635, 410, 0, 0 };

            if (zoomIn)
            {
                daOut = new DoubleAnimation { To = 0, Duration = TimeSpan.FromSeconds(animation_timer) };
                daIn = new DoubleAnimation { To = 1, Duration = TimeSpan.FromSeconds(animation_timer) };
                daMiddle = new DoubleAnimation { To = 1, Duration = TimeSpan.FromSeconds(animation_timer) };

                // If gPlatformFocusPosition is not 1 to 6, this all-zero array is kept and the
                // rectangle animates to Thickness(0,0,0,0).
                int[] margins_pf = new int[4];

                // Positions 1 to 6 select the margin arrays array_p1 to array_p6, in the same
                // order as the buttons in SetGamePlatformFocus.
                switch (gPlatformFocusPosition)
                {
                    case 1:
                        margins_pf = array_p1;
                        break;
                    case 2:
                        margins_pf = array_p2;
                        break;
                    case 3:
                        margins_pf = array_p3;
                        break;
                    case 4:
                        margins_pf = array_p4;
                        break;
                    case 5:
                        margins_pf = array_p5;
                        break;
                    case 6:
                        margins_pf = array_p6;
                        break;

                }

                // Only the zoom-in target depends on the focused platform; zoom-out always returns
                // to the fixed margins array.
                marginAnimation = new ThicknessAnimation
                {
                    To = new Thickness(margins_pf[0], margins_pf[1], margins_pf[2], margins_pf[3]),
                    Duration = TimeSpan.FromSeconds(animation_timer)
                };
            }
            else
            {
                daOut = new DoubleAnimation { To = 1, Duration = TimeSpan.FromSeconds(animation_timer) };
                daIn = new DoubleAnimation { To = 0, Duration = TimeSpan.FromSeconds(animation_timer) };
                daMiddle = new DoubleAnimation { To = 0, Duration = TimeSpan.FromSeconds(animation_timer) };

                marginAnimation = new ThicknessAnimation
                {
                    To = new Thickness(margins[0], margins[1], margins[2], margins[3]),
                    Duration = TimeSpan.FromSeconds(animation_timer)
                };
            }

            daOut.BeginTime = TimeSpan.Zero;
            // Setting the attached Storyboard.Target property directly is the same as calling
            // Storyboard.SetTarget.
            daOut.SetValue(Storyboard.TargetProperty, btn_pf_zoomout);
            Storyboard.SetTargetProperty(daOut, new PropertyPath(OpacityProperty));

            daIn.BeginTime = TimeSpan.Zero;
            daIn.SetValue(Storyboard.TargetProperty, grid_pf_zoomin);
            Storyboard.SetTargetProperty(daIn, new PropertyPath(OpacityProperty));

            daMiddle.BeginTime = TimeSpan.Zero;
            // daMiddle and marginAnimation both target the red rectangle, one on Opacity and one
            // on Margin, so it fades and moves at the same time.
            daMiddle.SetValue(Storyboard.TargetProperty, gl_pf_red_rec);
            Storyboard.SetTargetProperty(daMiddle, new PropertyPath(OpacityProperty));

            marginAnimation.BeginTime = TimeSpan.Zero;
            marginAnimation.SetValue(Storyboard.TargetProperty, gl_pf_red_rec);
            Storyboard.SetTargetProperty(marginAnimation, new PropertyPath(MarginProperty));

            // A 60 fps rate is set on each child timeline as well as on the storyboard.
            Timeline.SetDesiredFrameRate(daOut, 60);
            Timeline.SetDesiredFrameRate(daIn, 60);
            Timeline.SetDesiredFrameRate(daMiddle, 60);
            Timeline.SetDesiredFrameRate(marginAnimation, 60);
            storyboard.Children.Add(daOut);
            storyboard.Children.Add(daIn);
            storyboard.Children.Add(daMiddle);
            storyboard.Children.Add(marginAnimation);
            Timeline.SetDesiredFrameRate(storyboard, 60);
            if (zoomIn)
            {
                // The grid must be visible before its opacity animates from 0, or the fade-in
                // would not be seen.
                grid_pf_zoomin.Visibility = Visibility.Visible;
                // Keyboard focus moves to the platform button at once, without waiting for the
                // animation to end.
                SetGamePlatformFocus();
                // The zoom-out button is only hidden after it has faded out. The _isZoomedIn check
                // keeps a late Completed event from hiding it after a zoom-out has already
                // started.
                storyboard.Completed += (s, e) =>
                {
                    // Ensure we're still in zoomed in state when animation completes
                    if (_isZoomedIn)
                    {
                        btn_pf_zoomout.Visibility = Visibility.Hidden;
                    }
                };
            }
            else
            {

                // The zoom-out button becomes visible first so its fade from 0 to 1 can be seen,
                // and the zoom-in grid is hidden only after it has faded.
                btn_pf_zoomout.Visibility = Visibility.Visible;
                storyboard.Completed += (s, e) =>
                {
                    // Ensure we're still in zoomed out state when animation completes
                    if (!_isZoomedIn)
                    {
                        grid_pf_zoomin.Visibility = Visibility.Hidden;
                    }
                };
            }
            // All four children have BeginTime zero, so they run together for animation_timer
            // seconds.
            storyboard.Begin();
        }

        /// <summary>
        /// Focuses the button that matches gPlatformFocusPosition, using the same 1 to 6 order as
        /// the margin arrays; any other value leaves focus unchanged.
        /// </summary>
        private void SetGamePlatformFocus()
        {
            switch (gPlatformFocusPosition)
            {
                case 1:
                    btn_gp_steam.Focus();
                    break;
                case 2:
                    btn_gp_ubisoft.Focus();
                    break;
                case 3:
                    btn_gp_xbox.Focus();
                    break;
                case 4:
                    btn_gp_epic.Focus();
                    break;
                case 5:
                    btn_gp_battlenet.Focus();
                    break;
                case 6:
                    btn_gp_msiapp.Focus();
                    break;
            }
        }


        /// <summary>
        /// 當按鈕聚焦可點擊狀態改變時觸發。
        /// </summary>
        private void Btn_pf_zoomout_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }


        /// <summary>
        /// 遊戲平台放大檢視鍵盤焦點變化。
        /// </summary>
        /// <remarks>
        /// 當縮放容器獲得或失去焦點時觸發：
        /// - 獲得焦點：將焦點設到平台按鈕並顯示導覽列
        /// - 失去焦點：隱藏導覽列並縮回平台選單
        /// </remarks>
        private void GL_PF_ZoomIn_Container_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {

            // Focus has left the zoomed-in platform container, so the navigation bar is hidden and
            // the menu zooms back out.
            if ((bool)e.NewValue == false)
            {
                gl_navibar.Visibility = Visibility.Hidden;
                try
                {// self profilie / setting button for game library only
                    // The profile button stays hidden for the "game library" and "add game"
                    // entries. An out-of-range SelectedIndex, such as -1 with nothing selected,
                    // throws and is only logged.
                    if (Manipulate_GL_Items[listView_GL.SelectedIndex].IdentificationCode == "game library" || Manipulate_GL_Items[listView_GL.SelectedIndex].IdentificationCode == "add game") gl_btn_navi_gameprofile.Visibility = Visibility.Hidden;
                    else gl_btn_navi_gameprofile.Visibility = Visibility.Visible;
                }
                catch (Exception err)
                { 
                    LoggerToFile.WriteAsync(err.Message ?? "");
                }

                // With a single item in GL_Items the menu stays zoomed in when focus leaves.
                if (GL_Items.Count > 1 || listView_GL == null) GamingPlatformAnimation(false);
            }
            else if ((bool)e.NewValue == true)
            {
                try
                {
                    // last_focusIndex is 1-based (1 to 6) while GPButtonList is 0-based, hence the
                    // -1. An out-of-range index is caught and logged.
                    GPButtonList[last_focusIndex - 1].Focus(); // Set keybord focus to gamingplatform list (1 ~ 6)
                }
                catch (Exception err)
                {
                    LoggerToFile.WriteAsync("GPButtonList[last_focusIndex - 1].Focus() error: " + err.Message + ".");
                }

                // On entering the zoom-in view, both parts of the enlarged list panel and the
                // profile button are hidden.
                gl_navibar.Visibility = Visibility.Visible;
                grid_gl_listView_bigF2.Visibility = Visibility.Hidden;
                grid_gl_listView_bigF2_second_part.Visibility = Visibility.Hidden;
                gl_btn_navi_gameprofile.Visibility = Visibility.Hidden;
            }

        }

        /// <summary>
        /// 遊戲平台放大視圖鍵盤按鍵處理。
        /// </summary>
        /// <remarks>
        /// 支援的按鍵：
        /// - 上/下：在平台選單中移動焦點
        /// - 右/左：將平台標記移到下一個/上一個平台
        /// - Enter：點擊目前聚焦的平台按鈕
        /// </remarks>
        private void GL_PF_ZoomIn_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Up and Down only move focus between controls inside grid_pf_zoomin; they do not move
            // the red rectangle.
            if (e.Key == Key.Up)
            {
                grid_pf_zoomin.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
            }
            else if (e.Key == Key.Down)
            {
                grid_pf_zoomin.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
            }
            else if (e.Key == Key.Return)
            {
                // Enter raises Click on the focused platform button, which runs its Click handlers
                // as if it had been clicked.
                if (GPButtonList.Any(x => x.IsFocused))
                {
                    GPButtonList.Find(x => x.IsFocused).RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
                }
            }
            else if (e.Key == Key.Right)
            {

                var gl_pf_red_rec = (Image)this.FindName("gl_pf_red_rec");
                // The thread only marshals back onto the UI thread through Dispatcher.Invoke, so
                // the bounds check and index change run on the UI thread. For example, at index 3
                // Right animates from 3 to 4 and stores 4; at 6 nothing happens.
                Thread thread_move = new Thread(() =>
                {

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (last_focusIndex < 6)
                        {

                            StartAnimationAction(last_focusIndex, last_focusIndex + 1);

                            last_focusIndex++;
                        }
                    });
                });
                thread_move.Start();




            }
            else if (e.Key == Key.Left)
            {

                var gl_pf_red_rec = (Image)this.FindName("gl_pf_red_rec");
                Thread thread_move = new Thread(() =>
                {

                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The lower bound of 2 keeps last_focusIndex at 1 or above. At 1, Left
                        // does nothing; at 2, it animates to 1.
                        if (last_focusIndex >= 2)
                        {

                            StartAnimationAction(last_focusIndex, last_focusIndex - 1);

                            last_focusIndex--;
                        }
                    });
                });
                thread_move.Start();
            }


        }

        /// <summary>
        /// 遊戲列表容器鍵盤焦點變化：切換列表的聚焦/未聚焦版面。
        /// </summary>
        private void GL_LV_Container_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Focus events raised before the first layout is done are ignored, so the list is not
            // switched before item positions exist.
            if (!_isInitialLayoutDone) return;

            bool hasFocus = (bool)e.NewValue;

            // Once any focus storyboard exists, the flag is cleared so the deferred switch below
            // is not blocked by an earlier transition.
            if (sb_lv_focus_changing != null)
            {
                bAnimationGLFocusChanging = false;
            }

            if (hasFocus)
            {
                // Deferring at Input priority lets focus settle first. The re-check then drops
                // transient focus changes, such as focus passing through the list on its way
                // elsewhere.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (!listView_GL.IsKeyboardFocusWithin) return;

                    gl_navibar.Visibility = Visibility.Visible;

                    // With one item or none, only the navigation bar is shown and the list keeps
                    // its current layout.
                    if (GL_Items.Count <= 1 && listView_GL != null)
                    {
                        LoggerToFile.WriteAsync("GL_Items.Count <= 1");
                        return;
                    }

                    // While a move or fade animation is running, the layout switch is skipped so
                    // the two animations do not fight over item margins.
                    if (!bActioning_Move && !bActioning_FadeInOut && !bAnimationGLFocusChanging)
                    {
                        grid_gl_listView_bigF2.Visibility = Visibility.Visible;
                        lV_GL_All.Visibility = Visibility.Hidden;
                        grid_gl_listView_bigF2_second_part.Visibility = Visibility.Visible;
                        Animation_gl_unfocus(false);
                    }
                }), DispatcherPriority.Input);
            }
            else
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // If focus has returned to the list by the time this runs, the unfocused
                    // layout is not applied.
                    if (listView_GL.IsKeyboardFocusWithin) return;

                    gl_navibar.Visibility = Visibility.Hidden;

                    if (!bActioning_Move && !bActioning_FadeInOut && !bAnimationGLFocusChanging)
                    {
                        grid_gl_listView_bigF2.Visibility = Visibility.Hidden;
                        lV_GL_All.Visibility = Visibility.Visible;
                        grid_gl_listView_bigF2_second_part.Visibility = Visibility.Hidden;
                        Animation_gl_unfocus(true);
                    }
                }), DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// 取得陣列中與目標值最接近的索引。
        /// </summary>
        private int GetClosestIndex(double[] array, double currentTarget)
        {
            // Linear scan that keeps the first index on ties and returns 0 for an empty array. For
            // example, {100, 500, 900} with target 480 gives distances 380, 20 and 420, so the
            // result is 1.
            int closestIndex = 0;
            double minDistance = double.MaxValue;

            for (int i = 0; i < array.Length; i++)
            {
                double distance = Math.Abs(array[i] - currentTarget);
                if (distance < minDistance)
                {
                    minDistance = distance;
                    closestIndex = i;
                }
            }

            return closestIndex;
        }


        /// <summary>
        /// 遊戲列表聚焦/未聚焦切換動畫。
        /// </summary>
        /// <remarks>
        /// 淡入/淡出放大區域，並將每個項目移到對應的位置，選中項目在聚焦時放大。
        /// </remarks>
        /// <param name="unfocus">
        ///   true 表示列表失去焦點，false 表示列表獲得焦點。
        /// </param>
        private void Animation_gl_unfocus(bool unfocus)
        {
            // A call within 50 ms of the previous one is dropped completely, and the timestamp is
            // shared through _lastJoystickInput.
            if ((DateTime.Now - _lastJoystickInput).TotalMilliseconds < 50) return; // 限制每秒最多 20 次 Left/Right，避免過快的輸入導致動畫錯亂
            _lastJoystickInput = DateTime.Now; // Record the time of this input for debouncing

            if (sb_lv != null)
            {
                // If a move animation is flagged as running, its flags are reset and the zoom-out
                // button is re-enabled instead of stopping sb_lv. Otherwise sb_lv is stopped.
                if (_isMoveAnimationRunning)
                {
                    _isMoveAnimationRunning = false;
                    bActioning_Move = false;
                    bActioning_FadeInOut = false;
                    btn_pf_zoomout.IsEnabled = true;
                }
                else
                {
                    sb_lv.Stop();
                }
            }

            // Stop any running animation (Storyboard must be stopped, not just created)
            if (sb_lv_focus_changing != null)
            {
                // The previous focus storyboard is stopped so its margin and opacity animations
                // stop holding the same properties.
                sb_lv_focus_changing.Stop();
            }
            sb_lv_focus_changing = new Storyboard();

            // Unfocusing fades the enlarged panels out instantly (0 s), while focusing fades them
            // in over animation_moving_timer. Item margins below always use
            // animation_moving_timer.
            double actualTimer = unfocus ? 0 : animation_moving_timer;
            var animDuration = new Duration(TimeSpan.FromSeconds(actualTimer));
            Console.WriteLine(String.Format("animDuration actualTimer: {0}", actualTimer));

            // 列表淡出/淡入動畫
            var listFadeAnim = new DoubleAnimation
            {
                To = unfocus ? 0.0 : 1.0,
                Duration = animDuration,
                BeginTime = TimeSpan.Zero
            };
            Storyboard.SetTarget(listFadeAnim, grid_gl_listView_bigF2);
            Storyboard.SetTargetProperty(listFadeAnim, new PropertyPath(OpacityProperty));
            Timeline.SetDesiredFrameRate(listFadeAnim, 60);    // ← 每個 Timeline 也要設

            sb_lv_focus_changing.Children.Add(listFadeAnim);

            // 第二部分淡出/淡入動畫
            var listFadeAnim2 = new DoubleAnimation
            {
                To = unfocus ? 0.0 : 1.0,
                Duration = animDuration,
                BeginTime = TimeSpan.Zero
            };
            Storyboard.SetTarget(listFadeAnim2, grid_gl_listView_bigF2_second_part);
            Storyboard.SetTargetProperty(listFadeAnim2, new PropertyPath(OpacityProperty));
            Timeline.SetDesiredFrameRate(listFadeAnim2, 60);

            sb_lv_focus_changing.Children.Add(listFadeAnim2);

            // 每個項目的位置動畫
            var items = ViewClass.GetListViewItemsFromList(listView_GL);

            // i is paired with the enumerated items to index Manipulate_GL_Items and compare
            // against SelectedIndex, so both must follow the same order.
            int i = 0;
            foreach (var item in items)
            {
                // 計算目標 Margin
                double targetLeft;


                // With fewer than 5 items, positions are computed from the offset to the selected
                // item. With SelectedIndex 1: item 0 goes to 1239; item 1 goes to 1661.5 when
                // focused or 1652 when not; item 2 goes to 2255 when focused or 2065 when not.
                if (Manipulate_GL_Items.Count < 5)
                {
                    // 固定值為參考
                    const double centerX = 1652;
                    const double deltaX = 413;
                    const double centerOffset = 9.5;
                    const double fixedOffset = 190;

                    int offset = i - listView_GL.SelectedIndex;

                    if (unfocus)
                    {
                        targetLeft = centerX + offset * deltaX;
                    }
                    else
                    {
                        if (offset < 0)
                        {
                            // 左側物件
                            targetLeft = centerX + offset * deltaX;
                        }
                        else if (offset == 0)
                        {
                            // 選中的物件
                            targetLeft = centerX + centerOffset;
                        }
                        else
                        {
                            // 右側物件
                            targetLeft = centerX + offset * deltaX + fixedOffset;
                        }
                    }


                }
                else
                {
                    // With 5 or more items, each item snaps to the slot in the target layout's
                    // position array that is nearest its current left margin.
                    double currentLeft = item.Margin.Left;
                    int unfocus_closestIndex = GetClosestIndex(unfocus ? array_gl_item_location_unfocus : array_gl_item_location_focus, currentLeft);
                    targetLeft = unfocus ? array_gl_item_location_unfocus[unfocus_closestIndex] : array_gl_item_location_focus[unfocus_closestIndex]; // 目標位置

                }


                // Margins animate only Left; top, right and bottom are set to 0.
                var marginAnim = new ThicknessAnimation
                {
                    To = new Thickness(targetLeft, 0, 0, 0),
                    Duration = new Duration(TimeSpan.FromSeconds(animation_moving_timer))
                };
                Storyboard.SetTarget(marginAnim, item);
                Storyboard.SetTargetProperty(marginAnim, new PropertyPath(MarginProperty));

                // Only the selected item zooms, and only when the list gains focus. Every item is
                // still passed to AnimationZoomItem with the same storyboard.
                bool needZoom = !unfocus && (i == listView_GL.SelectedIndex);
                AnimationZoomItem(sb_lv_focus_changing, item, Manipulate_GL_Items[i], needZoom);

                // 加入動畫，但不啟動
                sb_lv_focus_changing.Children.Add(marginAnim);
                i++;
            }

            // 最終統一啟動
            // Re-register Completed event each time to avoid multiple handler registrations
            sb_lv_focus_changing.Completed -= Sb_lv_focus_changing_Completed;
            sb_lv_focus_changing.Completed += Sb_lv_focus_changing_Completed;
            Timeline.SetDesiredFrameRate(sb_lv_focus_changing, 60);
            // Opacity, margin and zoom animations are all started together by this single Begin.
            sb_lv_focus_changing.Begin();

        }

        /// <summary>
        /// Clears the transition flag so GL_LV_Container_IsKeyboardFocusWithinChanged can switch
        /// layouts again.
        /// </summary>
        private void Sb_lv_focus_changing_Completed(object sender, EventArgs e)
        {
            bAnimationGLFocusChanging = false;
            // Check if focus is in ListView
            bool isFocusedInListView = listView_GL.IsKeyboardFocusWithin;

            // If focus is not in ListView
            if (!isFocusedInListView)
            {
                // When focus is outside the list, the manipulate panel is shown and bigF2 is made
                // visible again if it had been hidden.
                grid_gl_listView_bigF2_second_part_for_manipulate.Visibility = Visibility.Visible;
                if (grid_gl_listView_bigF2.Visibility == Visibility.Hidden) grid_gl_listView_bigF2.Visibility = Visibility.Visible;
            }
            else
            {
                // Check visibility of grid_gl_listView_bigF2_second_part_for_manipulate
                try
                {
                    // Inside the list, the manipulate panel is hidden for the "add game" and "game
                    // library" entries. An invalid SelectedIndex is only logged.
                    if (Manipulate_GL_Items[listView_GL.SelectedIndex].IdentificationCode == "add game" || Manipulate_GL_Items[listView_GL.SelectedIndex].IdentificationCode == "game library") grid_gl_listView_bigF2_second_part_for_manipulate.Visibility = Visibility.Hidden;
                }
                catch (Exception err)
                {
                    LoggerToFile.WriteAsync("Sb_lv_focus_changing_Completed exception: " + err.Message);
                }
            }
        }

        /// <summary>
        /// Depth-first search that tests each direct child before descending into it, returning the
        /// first match in that order, or null when nothing matches.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);

                if (child != null && child is childItem)
                    return (childItem)child;

                childItem childOfChild = FindVisualChild<childItem>(child);

                if (childOfChild != null)
                    return childOfChild;
            }

            return null;
        }

    }


}
