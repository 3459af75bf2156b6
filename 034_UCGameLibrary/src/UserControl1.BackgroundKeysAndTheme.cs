/*
 * Runs the game library's background picker and theme switching. Two key handlers turn Escape and
 * PageDown into clicks on the cancel and apply buttons, and the key handlers move focus between
 * the radio buttons, the photo strip and those buttons. The apply handler sends the chosen mode to
 * the component loader as "SetGLIndividualBGSetting :0" or ":1" and shows either the selected
 * game's background or the current custom image. The back handler reads the stored mode and resets
 * the radio buttons and background to match it. Both then hide the popup, send "ShowHeader" to the
 * main UI and refocus the background button, sharing the custom slideshow timer, _customBgPaths
 * and _currentCustomBgIndex. Other methods build a three-entry background list around the focused
 * game, derive a gradient from an image's dominant colors, and swap skin resource dictionaries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting.Channels;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Resources;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;

using SharedData;
using NamedPipeClientLib;
using System.Net;
using Microsoft.Win32;

namespace UC_GameLibrary
{
    /// <summary>
    /// UserControl1.xaml 的交互逻辑
    /// </summary>
    public partial class UserControl1 : UserControl
    {
        #region 键盘按钮实作

        /// <summary>
        /// Up leaves the cancel button for UniversalBackgroundRadioButton, and Escape and PageDown
        /// act as clicks on cancel and apply (Key.Next has the same value as Key.PageDown). All
        /// other keys are left to default handling.
        /// </summary>
        private void Uc_btn_background_cancel_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                // Focus is cleared first and the new focus is queued on the dispatcher at Input
                // priority. It is therefore set after this key event has been processed, not while
                // the button is still handling the Up key.
                Keyboard.ClearFocus();


                Dispatcher.BeginInvoke(new Action(() =>
                {
                    UniversalBackgroundRadioButton.Focus();

                }), DispatcherPriority.Input);
            }
            else if (e.Key == Key.Escape)
            {
                // Raising Button.ClickEvent runs the Click handlers attached to the button, as a
                // click would. It does not raise PreviewMouseDown.
                uc_btn_background_cancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (e.Key == Key.Next)
            {
                uc_btn_background_apply.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
        }


        /// <summary>
        /// Routed-event adapter so the add-photo button can reuse AddPhotoMethod.
        /// </summary>
        private void Add_photo_btn_MouseDown(object sender, RoutedEventArgs e)
        {
            AddPhotoMethod();
        }


        /// <summary>
        /// Escape and PageDown act like the cancel and apply buttons. They then fall through to the
        /// focus step below, as Return does, while every other key returns at once. After Escape,
        /// PageDown or Return on an Image, focus therefore ends on the apply button.
        /// </summary>
        private void BackgroundImage_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                uc_btn_background_cancel.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (e.Key == Key.Next)
            {
                uc_btn_background_apply.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
            }
            else if (e.Key != Key.Return)
            {
                return;
            }

            // Only an Image sender moves focus. For any other sender, Escape and PageDown have
            // still been turned into clicks above.
            Image image = sender as Image;
            if (image != null)
            {
                uc_btn_background_apply.Focus();
            }
        }


        /// <summary>
        /// Lets Down or Right on the last photo in photoManager jump to the apply button. Photos
        /// other than the last keep their default key behaviour.
        /// </summary>
        private void ForeroundImage_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Until photoManager exists there is nothing to compare against, so the key is
            // ignored.
            if (photoManager == null)
            {
                return;
            }

            Image image = sender as Image;
            if (image == null)
            {
                return;
            }

            // Climbs the visual tree from the image to its nearest ContentControl ancestor, which
            // is then compared with photoManager's children. Without such an ancestor the key is
            // ignored.
            DependencyObject parent = VisualTreeHelper.GetParent(image);
            while (parent != null && !(parent is ContentControl))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            ContentControl contentControl = parent as ContentControl;
            if (contentControl == null)
            {
                return;
            }

            int iChildrenCount = photoManager.Children.Count;
            // Only the last child qualifies. For example, with four children only the container at
            // index 3 passes this check.
            if (photoManager.Children[iChildrenCount - 1] != contentControl)
            {
                return;
            }

            if (e.Key == Key.Down || e.Key == Key.Right)
            {
                uc_btn_background_apply.Focus();
            }
        }

        #endregion

        #region 选择背景图
        /// <summary>
        /// Commits the radio-button choice. Individual mode sends ":0", stops the slideshow timer
        /// and shows the background of the game selected in listView_GL. Universal mode sends ":1"
        /// and shows the current custom image. With no custom images it switches back to individual
        /// mode, sends ":0" instead and logs the size of gl_customBG_Items.
        /// </summary>
        private void Uc_gl_popup_gamebackground_apply_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (IndividualBackgroundRadioButton.IsChecked == true)
            {
                DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("SetGLIndividualBGSetting :0"));

                // SelectedIndex is -1 when nothing is selected, which makes the indexer throw. The
                // exception is only written to the console, and the popup still closes below.
                try
                {
                    dt_bg_dynamic_custom_timer.Stop();
                    UpdateBackground(Manipulate_GL_Items[listView_GL.SelectedIndex]);
                }
                catch (Exception t)
                {
                    Console.WriteLine(t.Message);
                }
            }
            else if (UniversalBackgroundRadioButton.IsChecked == true)
            {
                DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("SetGLIndividualBGSetting :1"));

                if (_customBgPaths.Count > 0)
                {
                    dt_bg_dynamic_custom_timer.Stop();

                    if (_customBgPaths.Count > 0)
                    {
                        // Shows the entry at _currentCustomBgIndex rather than always entry 0.
                        // With two or more paths the timer is restarted; a single path stays
                        // static.
                        UpdateBackground(null, _customBgPaths[_currentCustomBgIndex].CustomBGAutoPlayImageSource);
                        if (_customBgPaths.Count > 1)
                            dt_bg_dynamic_custom_timer.Start();
                    }
                }
                else
                {
                    // With no custom images, the radio button and the stored setting fall back to
                    // individual mode. The displayed background is not changed on this path.
                    IndividualBackgroundRadioButton.IsChecked = true;

                    DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("SetGLIndividualBGSetting :0"));

                    LoggerToFile.WriteAsync(string.Format("gl_customBG_Items count: {0}", gl_customBG_Items.Count));
                }
            }

            // Closing steps shared with the back handler: hide the popup, ask the main UI to show
            // its header again, and return keyboard focus to the background button.
            uc_gamebackground.Visibility = Visibility.Hidden;
            API.SendDataToMainUI(Encoding.UTF8.GetBytes(@"ShowHeader"));

            uc_gl_btn_background.Focus();
        }


        /// <summary>
        /// Discards the unapplied choice by asking the component loader for the stored mode. It
        /// resets the radio buttons and background to that mode before closing the popup.
        /// </summary>
        private void Uc_gl_popup_gamebackground_back_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // SendData returns the loader's reply as bytes, decoded here as UTF-8. The reply must
            // be exactly "0" or "1" to restore a mode. Any other text, including one with padding
            // or a newline, only checks the individual radio button and leaves the background as
            // it is.
            byte[] bData = DataCenter.componentLoader.SendData(Encoding.UTF8.GetBytes("GetGLIndividualBGSetting"));
            string strBGConunt = Encoding.UTF8.GetString(bData);

            LoggerToFile.WriteAsync("Sync the sort mode: " + strBGConunt);

            if (strBGConunt == "0")
            {
                IndividualBackgroundRadioButton.IsChecked = true;

                try
                {
                    // The timer is stopped before the per-game background is shown. A missing
                    // selection throws in the indexer and is only written to the console.
                    dt_bg_dynamic_custom_timer.Stop();
                    UpdateBackground(Manipulate_GL_Items[listView_GL.SelectedIndex]);

                }
                catch (Exception t)
                {
                    Console.WriteLine(t.Message);
                }
            }
            else if (strBGConunt == "1")
            {
                // Unlike the apply handler, an empty _customBgPaths does not fall back here.
                // Universal stays checked, the timer is stopped, and the current background is
                // kept.
                UniversalBackgroundRadioButton.IsChecked = true;

                try
                {
                    dt_bg_dynamic_custom_timer.Stop();

                    if (_customBgPaths.Count > 0)
                    {
                        UpdateBackground(null, _customBgPaths[_currentCustomBgIndex].CustomBGAutoPlayImageSource);
                        if (_customBgPaths.Count > 1)
                            dt_bg_dynamic_custom_timer.Start();
                    }
                }
                catch (Exception t)
                {
                    Console.WriteLine(t.Message);
                }
            }
            else
                IndividualBackgroundRadioButton.IsChecked = true;

            // Same closing steps as the apply handler, whichever branch ran above.
            uc_gamebackground.Visibility = Visibility.Hidden;
            API.SendDataToMainUI(Encoding.UTF8.GetBytes(@"ShowHeader"));

            uc_gl_btn_background.Focus();
        }


        private void Uc_gl_popup_gamebackground_selet_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {

        }
        #endregion

        #region 凤凰
        private void Grid_pf_zoomin_GotFocus(object sender, RoutedEventArgs e)
        {
        }


        private void Grid_pf_zoomin_LostFocus(object sender, RoutedEventArgs e)
        {
        }


        private void ListView_GL_LostFocus(object sender, RoutedEventArgs e)
        {
        }


        private void ListView_GL_GotFocus(object sender, RoutedEventArgs e)
        {
        }


        private void ListView_GL_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
        }

        /// <summary>
        /// A left click anywhere in the list area gives keyboard focus to listView_GL itself. This
        /// tunnelling handler runs before the click reaches the element under the pointer.
        /// </summary>
        private void LV_GL_All_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            listView_GL.Focus();
        }

        /// <summary>
        /// Builds a vertical two-stop gradient from an image file's most common color. Every pixel
        /// is read, each channel is rounded down to a multiple of 20, and the five largest color
        /// bins are kept. If the largest bin outnumbers the other kept bins together, its color is
        /// used; otherwise the second bin's color is used. The gradient runs from that color at the
        /// top to the same color scaled by 0.8 at the bottom.
        /// </summary>
        private System.Windows.Media.LinearGradientBrush CalculateIconColorInsideClass(string imagePath)
        {
            // The file is loaded through System.Drawing. A missing or unreadable file throws out
            // of this method, since nothing here catches it.
            System.Drawing.Bitmap image = new System.Drawing.Bitmap(imagePath);

            var colorsList = new List<Tuple<int, int, int>>();
            // Rows are in the outer loop and columns in the inner one; GetPixel takes (x, y), so j
            // is the column. Alpha is ignored, so transparent pixels count by their RGB values.
            for (var i = 0; i < image.Height; i++)
                for (var j = 0; j < image.Width; j++)
                {
                    var pixel = image.GetPixel(j, i);
                    colorsList.Add(Tuple.Create((int)pixel.R, (int)pixel.G, (int)pixel.B));
                }

            // Integer division followed by multiplication floors each channel to a multiple of 20,
            // e.g. (137, 255, 19) becomes (120, 240, 0). Channels therefore stay within 0..240, so
            // the byte casts below never wrap. OrderByDescending is stable, so bins with equal
            // counts keep the order in which they were first seen in the scan.
            var pixels = colorsList
                .GroupBy(x => Tuple.Create(x.Item1 / 20 * 20, x.Item2 / 20 * 20, x.Item3 / 20 * 20))
                .OrderByDescending(g => g.Count())
                .Take(5);

            // Each entry holds (pixel count, R, G, B) for one bin, largest count first.
            var listItems = new List<Tuple<int, int, int, int>>();
            foreach (var pixel in pixels)
            {
                var count = pixel.Count();
                var r = pixel.Key.Item1;
                var g = pixel.Key.Item2;
                var b = pixel.Key.Item3;

                var item = Tuple.Create(count, r, g, b);
                listItems.Add(item);
            }

            LinearGradientBrush ColorGradientBrush = new System.Windows.Media.LinearGradientBrush();
            // Start (0,0) and end (0,1) in the brush's relative coordinates give a top-to-bottom
            // gradient.
            ColorGradientBrush.StartPoint = new Point(0, 0);
            ColorGradientBrush.EndPoint = new Point(0, 1);

            // Darkening factor for the bottom stop, e.g. a bin color (120, 240, 0) gives a bottom
            // stop of (96, 192, 0).
            const double rubberCoefficient = 0.8;
            // Adds the counts of entries 1 to Count-1, the runner-up bins. With a single bin the
            // sum stays 0.
            int sum = 0;
            for (int i = 1; i <= listItems.Count - 1; i++)
            {
                sum += listItems[i].Item1;
            }

            // Example: counts 500, 200, 100, 50, 30 give a sum of 380, so the first color wins.
            // Counts 300, 200, 100, 50 give 350, so the second color is used. A one-color image
            // has sum 0 and always takes this branch, so listItems[1] is only read when at least
            // two bins exist.
            if (listItems[0].Item1 > sum)
            {
                ColorGradientBrush.GradientStops.Add(new GradientStop(
                System.Windows.Media.Color.FromArgb(255, (byte)listItems[0].Item2, (byte)listItems[0].Item3, (byte)listItems[0].Item4),
                0.0));
                ColorGradientBrush.GradientStops.Add(new GradientStop(
                System.Windows.Media.Color.FromArgb(255, (byte)(listItems[0].Item2 * rubberCoefficient), (byte)(listItems[0].Item3 * rubberCoefficient), (byte)(listItems[0].Item4 * rubberCoefficient)),
                1.0));
            }
            else
            {
                ColorGradientBrush.GradientStops.Add(new GradientStop(
                System.Windows.Media.Color.FromArgb(255, (byte)listItems[1].Item2, (byte)listItems[1].Item3, (byte)listItems[1].Item4),
                0.0));
                ColorGradientBrush.GradientStops.Add(new GradientStop(
                System.Windows.Media.Color.FromArgb(255, (byte)(listItems[1].Item2 * rubberCoefficient), (byte)(listItems[1].Item3 * rubberCoefficient), (byte)(listItems[1].Item4 * rubberCoefficient)),
                1.0));
            }

            return ColorGradientBrush;
        }


        /// <summary>
        /// Runs when keyboard focus enters or leaves the zoom-out button or any element inside it.
        /// Only entry (NewValue true) sets bBtn_PF_ZoomOut_GotFocus and starts
        /// GamingPlatformAnimation(true); leaving does nothing here.
        /// </summary>
        private void btn_pf_zoomout_IsKeyboardFocusWithinChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                bBtn_PF_ZoomOut_GotFocus = true;
                GamingPlatformAnimation(true);
            }
        }

        /// <summary>
        /// Marks the preview key-up of every key except Left and Right as handled. KeyUp handlers
        /// along the route then see only those two keys, unless they are registered for handled
        /// events.
        /// </summary>
        private void GL_PF_LVItem_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left || e.Key == Key.Right)
            {

            }
            else
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Rebuilds gl_dynamicBG_Iitems as three DynamicBGItem copies taken from
        /// Manipulate_GL_Items: the item before the focused list entry, the focused one, and the
        /// one after. The focused ListViewItem's position among those returned by
        /// ViewClass.GetListViewItemsFromList is used directly as an index into
        /// Manipulate_GL_Items, so both must be in the same order. If no entry is focused, the loop
        /// ends without assigning and gl_dynamicBG_Iitems keeps its old value.
        /// </summary>
        private void ReAssignBGFromReturnAnotherPages()
        {
            ObservableCollection<Item> ocTemp = Manipulate_GL_Items;

            List<DynamicBGItem> arraytemp = new List<DynamicBGItem>();
            int index = 0;

            // With five or more entries in GL_Items, the neighbours wrap around the ends. With
            // fewer, missing neighbours become blank items (see the else branch).
            if (this.GL_Items.Count >= 5)
            {
                foreach (ListViewItem x in ViewClass.GetListViewItemsFromList(this.listView_GL))
                {
                    // Unfocused entries only advance index. The first focused entry is processed
                    // and the loop then breaks.
                    if (x.IsFocused == false)
                    {
                        index++;
                        continue;
                    }

                    // Each copy takes the image source, brush, image type, identification code and
                    // background setting from its source item. When the setting is false and the
                    // type is "0" with an empty code, the image source is replaced with
                    // Default_ImageSource. Each try block writes any exception to the console and
                    // still adds the copy.
                    DynamicBGItem dbg = new DynamicBGItem();

                    if (index == 0)
                    {
                        // The focused entry is first, so the previous neighbour wraps to the last
                        // item. With six items, the list is built from indices 5, 0, 1.
                        dbg = new DynamicBGItem()
                        {
                            DynamicBgImageSource = ocTemp[ocTemp.Count - 1].BgImageSource,
                            DynamicBgLGBrush = ocTemp[ocTemp.Count - 1].LGBrush,
                            DynamicBgImageType = ocTemp[ocTemp.Count - 1].ImageType,
                            DynamicBgIdentificationCode = ocTemp[ocTemp.Count - 1].IdentificationCode,
                            DynamicBackgroundSetting = ocTemp[ocTemp.Count - 1].BackgroundSetting
                        };

                        try
                        {
                            if (dbg.DynamicBackgroundSetting == true)
                            {
                                dbg.DynamicBgImageSource = ocTemp[ocTemp.Count - 1].BgImageSource;
                            }
                            else if (ocTemp[ocTemp.Count - 1].ImageType == "0" && ocTemp[ocTemp.Count - 1].IdentificationCode == "")
                            {
                                dbg.DynamicBgImageSource = ocTemp[ocTemp.Count - 1].Default_ImageSource;
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }

                        arraytemp.Add(dbg);

                        dbg = new DynamicBGItem()
                        {
                            DynamicBgImageSource = ocTemp[index].BgImageSource,
                            DynamicBgLGBrush = ocTemp[index].LGBrush,
                            DynamicBgImageType = ocTemp[index].ImageType,
                            DynamicBgIdentificationCode = ocTemp[index].IdentificationCode,
                            DynamicBackgroundSetting = ocTemp[index].BackgroundSetting
                        };

                        try
                        {
                            if (dbg.DynamicBackgroundSetting == true)
                            {
                                dbg.DynamicBgImageSource = ocTemp[index].BgImageSource;
                            }
                            else if (ocTemp[index].ImageType == "0" && ocTemp[index].IdentificationCode == "")
                            {
                                dbg.DynamicBgImageSource = ocTemp[index].Default_ImageSource;
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }

                        arraytemp.Add(dbg);

                        dbg = new DynamicBGItem()
                        {
                            DynamicBgImageSource = ocTemp[index + 1].BgImageSource,
                            DynamicBgLGBrush = ocTemp[index + 1].LGBrush,
                            DynamicBgImageType = ocTemp[index + 1].ImageType,
                            DynamicBgIdentificationCode = ocTemp[index + 1].IdentificationCode,
                            DynamicBackgroundSetting = ocTemp[index + 1].BackgroundSetting
                        };

                        try
                        {
                            if (dbg.DynamicBackgroundSetting == true)
                            {
                                dbg.DynamicBgImageSource = ocTemp[index + 1].BgImageSource;
                            }
                            else if (ocTemp[index + 1].ImageType == "0" && ocTemp[index + 1].IdentificationCode == "")
                            {
                                dbg.DynamicBgImageSource = ocTemp[index + 1].Default_ImageSource;
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }

                        arraytemp.Add(dbg);
                    }
                    else if (index == ocTemp.Count - 1)
                    {
                        // The focused entry is last, so the next neighbour wraps to item 0. With
                        // six items, the indices are 4, 5, 0.
                        dbg = new DynamicBGItem()
                        {
                            DynamicBgImageSource = ocTemp[index - 1].BgImageSource,
                            DynamicBgLGBrush = ocTemp[index - 1].LGBrush,
                            DynamicBgImageType = ocTemp[index - 1].ImageType,
                            DynamicBgIdentificationCode = ocTemp[index - 1].IdentificationCode,
                            DynamicBackgroundSetting = ocTemp[index - 1].BackgroundSetting
                        };

                        try
                        {
                            if (dbg.DynamicBackgroundSetting == true)
                            {
                                dbg.DynamicBgImageSource = ocTemp[index - 1].BgImageSource;
                            }
                            else if (ocTemp[index - 1].ImageType == "0" && ocTemp[index - 1].IdentificationCode == "")
                            {
                                dbg.DynamicBgImageSource = ocTemp[index - 1].Default_ImageSource;
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }

                        arraytemp.Add(dbg);

                        dbg = new DynamicBGItem()
                        {
                            DynamicBgImageSource = ocTemp[index].BgImageSource,
                            DynamicBgLGBrush = ocTemp[index].LGBrush,
                            DynamicBgImageType = ocTemp[index].ImageType,
                            DynamicBgIdentificationCode = ocTemp[index].IdentificationCode,
                            DynamicBackgroundSetting = ocTemp[index].BackgroundSetting
                        };

                        try
                        {
                            if (dbg.DynamicBackgroundSetting == true)
                            {
                                dbg.DynamicBgImageSource = ocTemp[index].BgImageSource;
                            }
                            else if (ocTemp[index].ImageType == "0" && ocTemp[index].IdentificationCode == "")
                            {
                                dbg.DynamicBgImageSource = ocTemp[index].Default_ImageSource;
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }

                        arraytemp.Add(dbg);

                        dbg = new DynamicBGItem()
                        {
                            DynamicBgImageSource = ocTemp[0].BgImageSource,
                            DynamicBgLGBrush = ocTemp[0].LGBrush,
                            DynamicBgImageType = ocTemp[0].ImageType,
                            DynamicBgIdentificationCode = ocTemp[0].IdentificationCode,
                            DynamicBackgroundSetting = ocTemp[0].BackgroundSetting
                        };

                        try
                        {
                            if (dbg.DynamicBackgroundSetting == true)
                            {
                                dbg.DynamicBgImageSource = ocTemp[0].BgImageSource;
                            }
                            else if (ocTemp[0].ImageType == "0" && ocTemp[0].IdentificationCode == "")
                            {
                                dbg.DynamicBgImageSource = ocTemp[0].Default_ImageSource;
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }

                        arraytemp.Add(dbg);
                    }
                    else
                    {
                        // A middle entry uses index-1, index and index+1, e.g. focused entry 2
                        // gives 1, 2, 3.
                        dbg = new DynamicBGItem()
                        {
                            DynamicBgImageSource = ocTemp[index - 1].BgImageSource,
                            DynamicBgLGBrush = ocTemp[index - 1].LGBrush,
                            DynamicBgImageType = ocTemp[index - 1].ImageType,
                            DynamicBgIdentificationCode = ocTemp[index - 1].IdentificationCode,
                            DynamicBackgroundSetting = ocTemp[index - 1].BackgroundSetting
                        };

                        try
                        {
                            if (dbg.DynamicBackgroundSetting == true)
                            {
                                dbg.DynamicBgImageSource = ocTemp[index - 1].BgImageSource;
                            }
                            else if (ocTemp[index - 1].ImageType == "0" && ocTemp[index - 1].IdentificationCode == "")
                            {
                                dbg.DynamicBgImageSource = ocTemp[index - 1].Default_ImageSource;
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }

                        arraytemp.Add(dbg);

                        dbg = new DynamicBGItem()
                        {
                            DynamicBgImageSource = ocTemp[index].BgImageSource,
                            DynamicBgLGBrush = ocTemp[index].LGBrush,
                            DynamicBgImageType = ocTemp[index].ImageType,
                            DynamicBgIdentificationCode = ocTemp[index].IdentificationCode,
                            DynamicBackgroundSetting = ocTemp[index].BackgroundSetting
                        };

                        try
                        {
                            if (dbg.DynamicBackgroundSetting == true)
                            {
                                dbg.DynamicBgImageSource = ocTemp[index].BgImageSource;
                            }
                            else if (ocTemp[index].ImageType == "0" && ocTemp[index].IdentificationCode == "")
                            {
                                dbg.DynamicBgImageSource = ocTemp[index].Default_ImageSource;
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }

                        arraytemp.Add(dbg);

                        dbg = new DynamicBGItem()
                        {
                            DynamicBgImageSource = ocTemp[index + 1].BgImageSource,
                            DynamicBgLGBrush = ocTemp[index + 1].LGBrush,
                            DynamicBgImageType = ocTemp[index + 1].ImageType,
                            DynamicBgIdentificationCode = ocTemp[index + 1].IdentificationCode,
                            DynamicBackgroundSetting = ocTemp[index + 1].BackgroundSetting
                        };

                        try
                        {
                            if (dbg.DynamicBackgroundSetting == true)
                            {
                                dbg.DynamicBgImageSource = ocTemp[index + 1].BgImageSource;
                            }
                            else if (ocTemp[index + 1].ImageType == "0" && ocTemp[index + 1].IdentificationCode == "")
                            {
                                dbg.DynamicBgImageSource = ocTemp[index + 1].Default_ImageSource;
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }

                        arraytemp.Add(dbg);
                    }

                    // global_key decides which ChangePosition call runs. In both cases slot 1 is
                    // then overwritten with dbg_keep, so the middle entry comes from that field
                    // rather than from the focused item built above.
                    if (global_key == Key.Right)
                    {
                        ChangePosition(arraytemp, 2, 1);
                        arraytemp[1] = this.dbg_keep;
                    }
                    else
                    {
                        ChangePosition(arraytemp, 1, 0);
                        arraytemp[1] = this.dbg_keep;
                    }

                    // A new ObservableCollection is created from the three entries instead of
                    // changing the existing one.
                    gl_dynamicBG_Iitems = new ObservableCollection<DynamicBGItem>(arraytemp);

                    break;
                }
            }
            else
            {
                foreach (ListViewItem x in ViewClass.GetListViewItemsFromList(this.listView_GL))
                {
                    if (x.IsFocused)
                    {
                        // There is no wrap-around in this branch. For the first entry, ocTemp[-1]
                        // throws inside the initializer, so this blank item stays in slot 0. For
                        // the last entry, the third catch below puts a blank item in slot 2.
                        DynamicBGItem dbg = new DynamicBGItem();

                        try
                        {
                            dbg = new DynamicBGItem()
                            {
                                DynamicBgImageSource = ocTemp[index - 1].BgImageSource,
                                DynamicBgLGBrush = ocTemp[index - 1].LGBrush,
                                DynamicBgImageType = ocTemp[index - 1].ImageType,
                                DynamicBgIdentificationCode = ocTemp[index - 1].IdentificationCode,
                                DynamicBackgroundSetting = ocTemp[index - 1].BackgroundSetting
                            };

                            if (dbg.DynamicBackgroundSetting == true)
                            {
                                dbg.DynamicBgImageSource = ocTemp[index - 1].BgImageSource;
                            }
                            else if (ocTemp[index - 1].ImageType == "0" && ocTemp[index - 1].IdentificationCode == "")
                            {
                                dbg.DynamicBgImageSource = ocTemp[index - 1].Default_ImageSource;
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }

                        arraytemp.Add(dbg);

                        try
                        {
                            dbg = new DynamicBGItem()
                            {
                                DynamicBgImageSource = ocTemp[index].BgImageSource,
                                DynamicBgLGBrush = ocTemp[index].LGBrush,
                                DynamicBgImageType = ocTemp[index].ImageType,
                                DynamicBgIdentificationCode = ocTemp[index].IdentificationCode,
                                DynamicBackgroundSetting = ocTemp[index].BackgroundSetting
                            };

                            if (dbg.DynamicBackgroundSetting == true)
                            {
                                dbg.DynamicBgImageSource = ocTemp[index].BgImageSource;
                            }
                            else if (ocTemp[index].ImageType == "0" && ocTemp[index].IdentificationCode == "")
                            {
                                dbg.DynamicBgImageSource = ocTemp[index].Default_ImageSource;
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine(e.Message);
                        }

                        arraytemp.Add(dbg);

                        try
                        {
                            dbg = new DynamicBGItem()
                            {
                                DynamicBgImageSource = ocTemp[index + 1].BgImageSource,
                                DynamicBgLGBrush = ocTemp[index + 1].LGBrush,
                                DynamicBgImageType = ocTemp[index + 1].ImageType,
                                DynamicBgIdentificationCode = ocTemp[index + 1].IdentificationCode,
                                DynamicBackgroundSetting = ocTemp[index + 1].BackgroundSetting
                            };

                            if (dbg.DynamicBackgroundSetting == true)
                            {
                                dbg.DynamicBgImageSource = ocTemp[index + 1].BgImageSource;
                            }
                            else if (ocTemp[index + 1].ImageType == "0" && ocTemp[index + 1].IdentificationCode == "")
                            {
                                dbg.DynamicBgImageSource = ocTemp[index + 1].Default_ImageSource;
                            }
                        }
                        catch (Exception e)
                        {
                            dbg = new DynamicBGItem();
                            Console.WriteLine(e.Message);
                        }

                        arraytemp.Add(dbg);

                        // After ChangePosition, slot 1 is set to whatever slot 0 holds (for Right)
                        // or slot 2 holds (for any other key). Two slots then share one
                        // DynamicBGItem object.
                        if (global_key == Key.Right)
                        {
                            ChangePosition(arraytemp, 2, 1);
                            arraytemp[1] = arraytemp[0];
                        }
                        else
                        {
                            ChangePosition(arraytemp, 1, 0);
                            arraytemp[1] = arraytemp[2];
                        }

                        gl_dynamicBG_Iitems = new ObservableCollection<DynamicBGItem>(arraytemp);
                        break;
                    }

                    index++;
                }
            }
        }
        #endregion


        #region API呼叫

        /// <summary>
        /// Walks every FrameworkElement below this control, depth first, clearing its Style and
        /// calling ApplyTemplate so each element rebuilds its visuals without that explicit style.
        /// </summary>
        private void ApplyStyles()
        {
            foreach (FrameworkElement element in FindVisualChildren<FrameworkElement>(this))
            {
                element.Style = null;
                element.ApplyTemplate();
            }
        }

        /// <summary>
        /// Lazy pre-order walk of the visual tree: each child is yielded before its own
        /// descendants, the parent itself is never yielded, and a null parent yields nothing. Every
        /// nesting level adds one nested iterator, so each item of a deep tree passes through a
        /// chain of them.
        /// </summary>
        private static IEnumerable<T> FindVisualChildren<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                yield break;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(parent, i);

                if (child is T typedChild)
                    yield return typedChild;

                foreach (T childOfChild in FindVisualChildren<T>(child))
                    yield return childOfChild;
            }
        }

        /// <summary>
        /// Maps 0 to "dark" and 1 to "light"; any other value keeps the default "dark". Exceptions
        /// are only written to the console.
        /// </summary>
        public void ChangeToSelectedLayout(int iUI)
        {
            try
            {
                string strTheme = "dark";

                if (iUI == 0)
                {
                    strTheme = "dark";
                }
                else if (iUI == 1)
                {
                    strTheme = "light";
                }

                ChangeUIStyle(strTheme);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// Swaps the skin resource dictionaries. On the UI thread it looks for an element named
        /// uc_gameLib in the main window, falling back to this control, and does nothing when there
        /// is no main window. Off the UI thread it blocks on Dispatcher.Invoke and works only on
        /// this control's own dictionaries. The replacement folder name is built from
        /// SharedData.API.GetTheme(), not from strTemp, and all exceptions are swallowed.
        /// </summary>
        private void ChangeUIStyle(string strTemp)
        {
            try
            {

                if (Application.Current.Dispatcher.CheckAccess())
                {
                    Window win = Application.Current.MainWindow;
                    if (win != null)
                    {
                        // FindName returns null when no element has that name, and the as-cast
                        // gives null when it is not a UserControl. In both cases the fallback to
                        // this applies.
                        UserControl uc = win.FindName("uc_gameLib") as UserControl;
                        try
                        {
                            if (uc == null)
                                uc = this;
                        }
                        catch (Exception e)
                        { }

                        if (uc != null)
                        {
                            try
                            {
                                foreach (ResourceDictionary rd in uc.Resources.MergedDictionaries)
                                {
                                    // Only dictionaries with absolute source URIs are considered.
                                    // In each, the first aryUIStyle entry found in the URI is
                                    // replaced by "Resx_Skin_" plus the current theme text, e.g. a
                                    // segment Resx_Skin_Dark becomes Resx_Skin_Light when
                                    // GetTheme() yields Light. Assigning Source makes WPF reload
                                    // that dictionary, and the break limits it to one replacement
                                    // per dictionary.
                                    if (rd.Source.IsAbsoluteUri)
                                    {
                                        for (int i = 0; i < aryUIStyle.Length; i++)
                                        {
                                            if (rd.Source.AbsoluteUri.Contains(aryUIStyle[i]))
                                            {
                                                rd.Source = new Uri(rd.Source.AbsoluteUri.Replace(aryUIStyle[i], "Resx_Skin_" + SharedData.API.GetTheme().ToString()));
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            { }
                        }
                    }
                }
                else
                {
                    // Dispatcher.Invoke runs the lambda on the UI thread and waits for it, since
                    // this control and its resources belong to that thread.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            foreach (ResourceDictionary rd in this.Resources.MergedDictionaries)
                            {
                                if (rd.Source.IsAbsoluteUri)
                                {
                                    for (int i = 0; i < aryUIStyle.Length; i++)
                                    {
                                        if (rd.Source.AbsoluteUri.Contains(aryUIStyle[i]))
                                        {
                                            rd.Source = new Uri(rd.Source.AbsoluteUri.Replace(aryUIStyle[i], "Resx_Skin_" + SharedData.API.GetTheme().ToString()));
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        { }
                    });
                }
            }
            catch (Exception e)
            { }
        }

        /// <summary>
        /// Click handler with two different behaviours. On the UI thread it performs the same
        /// dictionary swap as ChangeUIStyle, but uses the window that contains this control and
        /// falls back to DataCenter.myUc1 instead of this. Off the UI thread it finds the
        /// dictionary entry matching the current theme, picks the opposite skin name, and passes
        /// both names and this control to SharedData.Localization.ChangeToSelectedLayout.
        /// </summary>
        private void btn_change_style_Click(object sender, RoutedEventArgs e)
        {
            if (Application.Current.Dispatcher.CheckAccess())
            {
                // Window.GetWindow finds the window hosting this control, which need not be
                // Application.Current.MainWindow. A control not yet placed in any window gets
                // null, and nothing changes.
                Window win = Window.GetWindow((DependencyObject)this);
                if (win != null)
                {
                    UserControl uc = win.FindName("uc_gameLib") as UserControl;

                    if (uc == null)
                        uc = DataCenter.myUc1;

                    if (uc != null)
                    {
                        try
                        {
                            foreach (ResourceDictionary rd in uc.Resources.MergedDictionaries)
                            {
                                if (rd.Source.IsAbsoluteUri)
                                {
                                    for (int i = 0; i < aryUIStyle.Length; i++)
                                    {
                                        if (rd.Source.AbsoluteUri.Contains(aryUIStyle[i]))
                                        {
                                            rd.Source = new Uri(rd.Source.AbsoluteUri.Replace(aryUIStyle[i], "Resx_Skin_" + SharedData.API.GetTheme().ToString()));
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception e2)
                        { }
                    }
                }
            }
            else
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        string strTemp = "";
                        foreach (ResourceDictionary rd in this.Resources.MergedDictionaries)
                        {
                            if (rd.Source.IsAbsoluteUri)
                            {
                                for (int i = 0; i < aryUIStyle.Length; i++)
                                {
                                    if (rd.Source.AbsoluteUri.Contains(aryUIStyle[i]))
                                    {
                                        // A switch is triggered only by the aryUIStyle entry equal
                                        // to the current theme's name. Dark maps to Light and
                                        // Light to Dark, and the break ends the search in that
                                        // dictionary.
                                        if (aryUIStyle[i] == "Resx_Skin_" + SharedData.API.GetTheme().ToString())
                                        {
                                            if (aryUIStyle[i] == "Resx_Skin_Dark")
                                                strTemp = "Light";
                                            else if (aryUIStyle[i] == "Resx_Skin_Light")
                                                strTemp = "Dark";
                                            SharedData.Localization.ChangeToSelectedLayout(aryUIStyle[i], "Resx_Skin_" + strTemp, this);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception e3)
                    { }
                });
            }
        }
        #endregion
    }
}
