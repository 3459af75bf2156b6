/*
 * Builds the resize animations for the game-library carousel tiles and settles the carousel once a
 * move animation ends. AnimationZoomItem finds named elements inside one tile's data template.
 * Through the Add*Animation helpers it queues width, height, font-size and margin animations into
 * a storyboard the caller supplies, picking large or small sizes and one of three tile layouts.
 * Sb_lv_Completed runs when the move storyboard finishes. If enough items exist, it shifts the
 * visible window Manipulate_GL_Items one slot in the direction of global_key and refills the freed
 * edge slot from GL_Items, wrapping around. It then clears the movement and click flags, re-hooks
 * the mouse and focus handlers, and sets bBGAnimationCompleted to say whether a background change
 * is pending.
 */
using Newtonsoft.Json.Linq;
using SharedData;
using System;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace UC_GameLibrary
{
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Picks one of three layouts from the item. The "game library" and "add game" entries get
        /// an icon and a caption; items with ImageType "1" or GameCover get an image plus a second
        /// image layer; all others get a background border and a centred grid. Large puts the outer
        /// grid at 560x261, and small puts it at 389x186, with the image layers 8 px smaller each
        /// way (381x178).
        /// </summary>
        private void AnimationZoomItem(Storyboard sb_lv, ListViewItem lvit, Item itemModel, bool isLarge)
        {
            // Named template parts live under the item's ContentPresenter, which FindName needs as
            // the templated parent; if it is not generated yet, nothing is added to the
            // storyboard.
            ContentPresenter container = FindVisualChild<ContentPresenter>(lvit);
            if (container == null) { return; }
            // The template comes from the item's selector for its current content, so the names
            // below resolve against the template that selector chooses.
            DataTemplate myDataTemplate = lvit.ContentTemplateSelector.SelectTemplate(lvit.Content, container);
            if (isLarge)
            {
                if (itemModel.IdentificationCode == "game library" || itemModel.IdentificationCode == "add game")
                {
                    // FindName returns null for an absent name, and casting null keeps it null;
                    // the Add*Animation helpers skip null targets, so a layout missing an element
                    // just loses that one animation.
                    var fe_lv = (Grid)myDataTemplate.FindName("lV_GL_ListViewItem", container);
                    var fe_cip = (Image)myDataTemplate.FindName("_ClipPathImageGL", container);
                    var fe_cip_t = (TextBlock)myDataTemplate.FindName("_GlLvItem", container);

                    AddDoubleAnimation(sb_lv, fe_lv, Grid.WidthProperty, 560);
                    AddDoubleAnimation(sb_lv, fe_lv, Grid.HeightProperty, 261);
                    AddDoubleAnimation(sb_lv, fe_cip, Image.WidthProperty, 150);
                    AddDoubleAnimation(sb_lv, fe_cip, Image.HeightProperty, 150);
                    AddDoubleAnimation(sb_lv, fe_cip_t, TextBlock.FontSizeProperty, 30);
                    // The caption's bottom margin grows to 48 in the large state and drops back to
                    // 28 in the small state, moving the text as the tile resizes.
                    AddThicknessAnimation(sb_lv, fe_cip_t, TextBlock.MarginProperty, new Thickness(0, 0, 0, 48));
                }
                else if (itemModel.ImageType == "1" || itemModel.GameCover)
                {

                    var fe_lv = (Grid)myDataTemplate.FindName("lV_GL_ListViewItem", container);
                    var fe_cip = (Image)myDataTemplate.FindName("_ClipPathImage", container);
                    var fe_cip_t = (Image)myDataTemplate.FindName("_ClipPathImage_ForTransparent", container);

                    AddDoubleAnimation(sb_lv, fe_lv, Grid.WidthProperty, 560);
                    AddDoubleAnimation(sb_lv, fe_lv, Grid.HeightProperty, 261);
                    AddDoubleAnimation(sb_lv, fe_cip, Image.WidthProperty, 560);
                    AddDoubleAnimation(sb_lv, fe_cip, Image.HeightProperty, 261);
                    AddDoubleAnimation(sb_lv, fe_cip_t, Image.WidthProperty, 560);
                    AddDoubleAnimation(sb_lv, fe_cip_t, Image.HeightProperty, 261);

                }
                else
                {
                    var fe_lv = (Grid)myDataTemplate.FindName("lV_GL_ListViewItem", container);
                    var fe_cip_bd = (Border)myDataTemplate.FindName("bd_bg_color", container);
                    var fe_cip_c = (Grid)myDataTemplate.FindName("_ClipPathImage_Grid", container);
                    AddDoubleAnimation(sb_lv, fe_lv, Grid.WidthProperty, 560);
                    AddDoubleAnimation(sb_lv, fe_lv, Grid.HeightProperty, 261);
                    // Image.WidthProperty is FrameworkElement.WidthProperty reached through a
                    // derived class, so it applies to this Border as well.
                    AddDoubleAnimation(sb_lv, fe_cip_bd, Image.WidthProperty, 560);
                    AddDoubleAnimation(sb_lv, fe_cip_bd, Image.HeightProperty, 261);
                    // The centred grid goes to 150x150 when large and 100x100 when small, while
                    // the icon in the special layout uses 150x150 and 103x101.
                    AddDoubleAnimation(sb_lv, fe_cip_c, Grid.WidthProperty, 150);
                    AddDoubleAnimation(sb_lv, fe_cip_c, Grid.HeightProperty, 150);

                }
            }
            else
            {
                if (itemModel.IdentificationCode == "game library" || itemModel.IdentificationCode == "add game")
                {
                    var fe_lv = (Grid)myDataTemplate.FindName("lV_GL_ListViewItem", container);
                    var fe_cip = (Image)myDataTemplate.FindName("_ClipPathImageGL", container);
                    var fe_cip_t = (TextBlock)myDataTemplate.FindName("_GlLvItem", container);
                    AddDoubleAnimation(sb_lv, fe_lv, Grid.WidthProperty, 389);
                    AddDoubleAnimation(sb_lv, fe_lv, Grid.HeightProperty, 186);
                    AddDoubleAnimation(sb_lv, fe_cip, Image.WidthProperty, 103);
                    AddDoubleAnimation(sb_lv, fe_cip, Image.HeightProperty, 101);
                    AddDoubleAnimation(sb_lv, fe_cip_t, TextBlock.FontSizeProperty, 24);
                    AddThicknessAnimation(sb_lv, fe_cip_t, TextBlock.MarginProperty, new Thickness(0, 0, 0, 28));
                }

                else if (itemModel.ImageType == "1" || itemModel.GameCover)
                {

                    var fe_lv = (Grid)myDataTemplate.FindName("lV_GL_ListViewItem", container);
                    var fe_cip = (Image)myDataTemplate.FindName("_ClipPathImage", container);
                    var fe_cip_t = (Image)myDataTemplate.FindName("_ClipPathImage_ForTransparent", container);
                    AddDoubleAnimation(sb_lv, fe_lv, Grid.WidthProperty, 389);
                    AddDoubleAnimation(sb_lv, fe_lv, Grid.HeightProperty, 186);
                    AddDoubleAnimation(sb_lv, fe_cip, Image.WidthProperty, 381);
                    AddDoubleAnimation(sb_lv, fe_cip, Image.HeightProperty, 178);
                    AddDoubleAnimation(sb_lv, fe_cip_t, Image.WidthProperty, 381);
                    AddDoubleAnimation(sb_lv, fe_cip_t, Image.HeightProperty, 178);
                }
                else
                {
                    var fe_lv = (Grid)myDataTemplate.FindName("lV_GL_ListViewItem", container);
                    var fe_cip_bd = (Border)myDataTemplate.FindName("bd_bg_color", container);
                    var fe_cip_c = (Grid)myDataTemplate.FindName("_ClipPathImage_Grid", container);
                    AddDoubleAnimation(sb_lv, fe_lv, Grid.WidthProperty, 389);
                    AddDoubleAnimation(sb_lv, fe_lv, Grid.HeightProperty, 186);
                    AddDoubleAnimation(sb_lv, fe_cip_bd, Image.WidthProperty, 381);
                    AddDoubleAnimation(sb_lv, fe_cip_bd, Image.HeightProperty, 178);
                    AddDoubleAnimation(sb_lv, fe_cip_c, Grid.WidthProperty, 100);
                    AddDoubleAnimation(sb_lv, fe_cip_c, Grid.HeightProperty, 100);
                }
            }

        }

        private void LV_GL_Left_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void LV_GL_Right_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void Sb_lv_Completed(object sender, EventArgs e)
        {
            // With fewer than five library items the window is not rotated; only the flag, handler
            // and focus reset below runs.
            if (this.GL_Items.Count >= 5)
            {
                Item item = new Item();
                ListViewItem lvItem = null;
                int idx = 0;
                try
                {
                    // Moving right forces the selection to slot 3, then finds in GL_Items the item
                    // held in slot 6 (3 + 3), the last slot, to learn which item follows it.
                    if (this.global_key == Key.Right)
                    {
                        if (listView_GL.SelectedIndex != 3)
                        {
                            listView_GL.SelectedIndex = 3;
                        }
                        idx = GL_Items.ToList().FindIndex(r => (r.Id == this.Manipulate_GL_Items[listView_GL.SelectedIndex + 3].Id));
                        // Removing the first slot and appending a placeholder keeps the count and
                        // shifts every entry left by one; the placeholder is overwritten at slot 6
                        // below, so the window needs at least seven slots.
                        Manipulate_GL_Items.RemoveAt(0);
                        Manipulate_GL_Items.Insert(Manipulate_GL_Items.Count, item);
                        // Wraps to the start. With 10 items, if the last slot held GL_Items[9],
                        // then idx is 9 and slot 6 gets GL_Items[0]; if idx is 4 it gets
                        // GL_Items[5]. An item not found gives idx -1, which also yields
                        // GL_Items[0].
                        if (idx == GL_Items.Count - 1)
                        {
                            Manipulate_GL_Items[6] = GL_Items[0];
                        }
                        else
                        {
                            Manipulate_GL_Items[6] = GL_Items[idx + 1];
                        }

                        // The new last container is hidden and parked at right-hand position 7
                        // before it is shown again.
                        lvItem = (ListViewItem)listView_GL.ItemContainerGenerator.ContainerFromIndex(listView_GL.Items.Count - 1);
                        lvItem.Visibility = Visibility.Hidden;
                        lvItem.Margin = new Thickness(array_gl_item_location_right[7], 0, 0, 0);
                    }
                    else
                    {
                        // Moving left mirrors the right case: the selection is forced to 1, slot 0
                        // is located, the last slot is dropped and a placeholder is inserted at
                        // the front. That placeholder is replaced by the predecessor, wrapping
                        // from index 0 to the end (idx 0 of 10 gives GL_Items[9]).
                        if (listView_GL.SelectedIndex != 1)
                        {
                            listView_GL.SelectedIndex = 1;
                        }
                        idx = GL_Items.ToList().FindIndex(r => (r.Id == this.Manipulate_GL_Items[listView_GL.SelectedIndex - 1].Id));

                        Manipulate_GL_Items.RemoveAt(Manipulate_GL_Items.Count - 1);
                        Manipulate_GL_Items.Insert(0, item);
                        if (idx == 0)
                        {
                            Manipulate_GL_Items[0] = GL_Items[GL_Items.Count - 1];
                        }
                        else
                        {
                            Manipulate_GL_Items[0] = GL_Items[idx - 1];
                        }

                        lvItem = (ListViewItem)listView_GL.ItemContainerGenerator.ContainerFromIndex(0);
                        lvItem.Visibility = Visibility.Hidden;
                        lvItem.Margin = new Thickness(array_gl_item_location_left[0], 0, 0, 0);
                    }
                    // Template application is queued at Render priority, so it runs after the
                    // pending layout pass; visibility is restored right after the call is queued,
                    // not after it runs.
                    Application.Current.Dispatcher.InvokeAsync(() =>
                    {
                        lvItem.ApplyTemplate();
                    }, DispatcherPriority.Render);
                    lvItem.Visibility = Visibility.Visible;
                }
                catch (Exception ex)
                {
                    // A failure in the rotation is logged with the current selected index, and
                    // execution continues to the reset below.
                    LoggerToFile.WriteAsync(string.Format("[Complete exception1]:{0}, Selected Index:{1}.", ex.Message, listView_GL.SelectedIndex));
                }
            }

            // These flags and the zoom-out button are reset whether or not a rotation took place.
            bActioning_FadeInOut = false;

            bRightGridClick = false;
            // Detaching before attaching leaves exactly one subscription, because removing a
            // handler that is not attached does nothing.
            lV_GL_Right.PreviewMouseLeftButtonDown -= LV_GL_Right_PreviewMouseLeftButtonDown;
            lV_GL_Right.PreviewMouseLeftButtonDown += LV_GL_Right_PreviewMouseLeftButtonDown;
            bLeftGridClick = false;
            lV_GL_Left.PreviewMouseLeftButtonDown -= LV_GL_Left_PreviewMouseLeftButtonDown;

            lV_GL_Left.PreviewMouseLeftButtonDown += LV_GL_Left_PreviewMouseLeftButtonDown;
            bActioning_Move = false;
            btn_pf_zoomout.IsEnabled = true;
            try
            {
                // Decides whether a background change is still pending; true means nothing is left
                // to animate. Moving between two special entries gives true. Moving from a special
                // entry to a game gives false only when individual backgrounds are on; otherwise
                // the flag keeps its value.
                if (this.strKeepOldSelectedId == "add game" || this.strKeepOldSelectedId == "game library")
                {
                    if (Manipulate_GL_Items[listView_GL.SelectedIndex].IdentificationCode == "game library" || Manipulate_GL_Items[listView_GL.SelectedIndex].IdentificationCode == "add game")
                    {
                        bBGAnimationCompleted = true;
                    }
                    else
                    {
                        if (this.IndividualBackgroundRadioButton.IsChecked == true)
                        {
                            bBGAnimationCompleted = false;
                        }
                    }
                }
                else
                {
                    // strKeepOldSelectedId holds either a game Id or a special code. A different
                    // game with more than two window entries and individual backgrounds on leaves
                    // a change pending, and the same game marks it done.
                    if (strKeepOldSelectedId != Manipulate_GL_Items[listView_GL.SelectedIndex].Id)
                    {
                        if (Manipulate_GL_Items.Count > 2)
                        {
                            if (this.IndividualBackgroundRadioButton.IsChecked == true)
                            {
                                bBGAnimationCompleted = false;
                            }
                        }
                    }
                    else
                    {
                        bBGAnimationCompleted = true;
                    }
                }
            }
            catch(Exception ex)
            {
                LoggerToFile.WriteAsync(string.Format("[Complete exception2]:{0}, Selected Index:{1}.", ex.Message, listView_GL.SelectedIndex));
            }

            // Logs only when keyboard focus is no longer inside the list after the move.
            if (!listView_GL.IsKeyboardFocusWithin)
            {
                LoggerToFile.WriteAsync(string.Format("After move [settled] listView_GL focus={0}", listView_GL.IsKeyboardFocusWithin));
            }
            // Same detach-then-attach pattern, so the focus handler is hooked once.
            listView_GL.IsKeyboardFocusWithinChanged -= GL_LV_Container_IsKeyboardFocusWithinChanged;
            listView_GL.IsKeyboardFocusWithinChanged += GL_LV_Container_IsKeyboardFocusWithinChanged;
            if (!listView_GL.IsKeyboardFocusWithin)
            {
                // Calls the handler directly with a synthetic change from true to false, so its
                // focus-lost path runs even though no change event is raised here.
                GL_LV_Container_IsKeyboardFocusWithinChanged(listView_GL,new DependencyPropertyChangedEventArgs(IsKeyboardFocusWithinProperty, true, false));
            }
            // Cleared last, after the window, flags and focus handling have all been settled.
            this._isMoveAnimationRunning = false;
        }

        /// <summary>
        /// Only To is set, so the animation starts from the property's current value and can
        /// reverse mid-way without a jump. It shares animation_moving_timer with
        /// AddDoubleAnimation, so margin and size changes finish together, and its desired frame
        /// rate is 60.
        /// </summary>
        private void AddThicknessAnimation(Storyboard sb, DependencyObject target, DependencyProperty property, Thickness toValue)
        {
            if (target == null) return;
            var thicknessAnimation = new ThicknessAnimation
            {
                To = toValue,
                Duration = TimeSpan.FromSeconds(animation_moving_timer),
                BeginTime = TimeSpan.Zero,
            };
            Storyboard.SetTarget(thicknessAnimation, target);
            Storyboard.SetTargetProperty(thicknessAnimation, new PropertyPath(property));
            Timeline.SetDesiredFrameRate(thicknessAnimation, 60);
            sb.Children.Add(thicknessAnimation);
        }

        /// <summary>
        /// Uses animation_timer instead of animation_moving_timer, so fades can run on a different
        /// duration than the size and margin animations.
        /// </summary>
        private void AddOpacityAnimation(Storyboard sb, DependencyObject target, double toValue)
        {
            if (target == null) return;
            var doubleAnimation = new DoubleAnimation
            {
                To = toValue,
                Duration = TimeSpan.FromSeconds(animation_timer),
                BeginTime = TimeSpan.Zero,
                AutoReverse = false,
            };
            Storyboard.SetTarget(doubleAnimation, target);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(UIElement.OpacityProperty));
            Timeline.SetDesiredFrameRate(doubleAnimation, 60);
            sb.Children.Add(doubleAnimation);
        }

        /// <summary>
        /// Follows the same pattern for any double property. A null target is skipped, and with no
        /// From the tile resizes from wherever an earlier animation left it.
        /// </summary>
        private void AddDoubleAnimation(Storyboard sb, DependencyObject target, DependencyProperty property, double toValue)
        {
            if (target == null) return;
            var doubleAnimation = new DoubleAnimation
            {
                To = toValue,
                Duration = TimeSpan.FromSeconds(animation_moving_timer),
                BeginTime = TimeSpan.Zero,
            };
            Storyboard.SetTarget(doubleAnimation, target);
            Storyboard.SetTargetProperty(doubleAnimation, new PropertyPath(property));
            Timeline.SetDesiredFrameRate(doubleAnimation, 60);
            sb.Children.Add(doubleAnimation);
        }
    }
}
