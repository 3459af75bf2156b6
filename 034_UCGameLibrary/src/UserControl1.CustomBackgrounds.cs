/*
 * Runs the game library's background-picture panel and a click shortcut that steps the game list
 * one item left. Opening the panel asks the component loader for the saved mode, "0" for per-game
 * backgrounds and "1" for one shared slideshow. Apply writes the chosen mode back; Cancel reads
 * the saved mode again and restores it, so an unapplied radio change is dropped. Shared pictures
 * are kept in three places: a JSON list at pathOfDynamicBGLoopPlayFile, one wrapper per picture in
 * photoManager, and _customBgPaths in memory. Adding and deleting pictures update all three. Once
 * a shared picture is shown, dt_bg_dynamic_custom_timer is started only when more than one picture
 * exists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using NamedPipeClientLib;
using SharedData;
using System.Text;
using System.Runtime.CompilerServices;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls.Primitives;
using System.Security.Cryptography;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Media.Animation;
using System.Net.WebSockets;

namespace UC_GameLibrary
{
    public partial class UserControl1 : UserControl
    {
        /// <summary>
        /// Treats a mouse click as a Left key press on the game list: it sends a Left key event to
        /// the selected item and then moves the selection back by one.
        /// </summary>
        void LV_GL_Left_PreviewMouseLeftButtonDown(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicks are ignored while a move, fade or focus animation runs, so a second change of
            // selection cannot start mid-animation.
            if (bActioning_Move || bActioning_FadeInOut || bAnimationGLFocusChanging)
                return;

            if (listView_GL.IsKeyboardFocusWithin == false)
                listView_GL.Focus();

            try
            {
                // Index 0 has nothing to its left, and -1 means no selection, so both return here;
                // the finally block still marks the click handled.
                if (listView_GL.SelectedIndex <= 0)
                    return;

                // Set before the synthetic key is raised, so the key handlers reached by it can
                // tell that the press came from a click and not from the keyboard.
                bLeftGridClick = true;

                var container = listView_GL.ItemContainerGenerator.ContainerFromIndex(listView_GL.SelectedIndex) as ListViewItem;
                if (container != null)
                {
                    RoutedEvent re = Keyboard.PreviewKeyDownEvent;
                    // A key event with timestamp 0 and Key.Left, routed as PreviewKeyDown from the
                    // selected item's container, so it follows the same handler path as a real key
                    // press.
                    KeyEventArgs keyargs = new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(container), 0, Key.Left);
                    keyargs.RoutedEvent = re;
                    container.RaiseEvent(keyargs);
                }

                // For example, with SelectedIndex 3 the selection becomes 2.
                int newIndex = listView_GL.SelectedIndex - 1;
                if (newIndex >= 0)
                {
                    listView_GL.SelectedIndex = newIndex;

                    // Runs at Loaded priority so the new item's container has been generated and
                    // laid out before focus is given to it.
                    Dispatcher.BeginInvoke(new Action(() =>
                    {
                        var newContainer = listView_GL.ItemContainerGenerator.ContainerFromIndex(newIndex) as ListViewItem;
                        if (newContainer != null)
                        {
                            newContainer.Focus();
                        }
                        else
                            listView_GL.ScrollIntoView(listView_GL.Items[newIndex]);

                    }), DispatcherPriority.Loaded);
                }
            }
            catch (Exception ex)
            {
                LoggerToFile.WriteAsync("LV_GL_Left_PreviewMouseLeftButtonDown exception: " + ex.Message);
            }
            finally
            {
                // Always marked handled, even on an early return or an exception, so the click
                // never reaches the list's own mouse selection logic.
                e.Handled = true;
            }
        }

        /// <summary>
        /// Builds a top-to-bottom gradient from an image's dominant color band. The end stop is the
        /// same color darkened to 80%.
        /// </summary>
        public System.Windows.Media.LinearGradientBrush CalculateIconColor(string imagePath)
        {
            // Reads every pixel with GetPixel, so the cost grows with width times height.
            System.Drawing.Bitmap image = new System.Drawing.Bitmap(imagePath);

            var pixelColors = new List<Tuple<int, int, int>>();

            // Calculate color of each pixel
            for (var y = 0; y < image.Height; y++)
            {
                for (var x = 0; x < image.Width; x++)
                {
                    var pixel = image.GetPixel(x, y);
                    var argb = System.Tuple.Create((int)pixel.R, (int)pixel.G, (int)pixel.B);
                    pixelColors.Add(argb);
                }
            }

            // Get the most popular colors
            var mostCommonColors = pixelColors
                .GroupBy(x => new {
                    R = 20 * (x.Item1 / 20),
                    G = 20 * (x.Item2 / 20),
                    B = 20 * (x.Item3 / 20)
                })
                .OrderByDescending(g => g.Count())
                .Take(5);

            var colorList = new List<Tuple<int, int, int, int>>();
            foreach (var group in mostCommonColors)
            {
                var count = group.Count();
                var red = group.Key.R;
                var green = group.Key.G;
                var blue = group.Key.B;

                var colorRecord1 = System.Tuple.Create(count, red, green, blue);
                colorList.Add(colorRecord1);
            }

            System.Windows.Media.LinearGradientBrush linearBrush = new System.Windows.Media.LinearGradientBrush();
            linearBrush.StartPoint = new System.Windows.Point(0, 0);
            linearBrush.EndPoint = new System.Windows.Point(0, 1);

            double lightFactor = 0.8;

            // Adds up the pixel counts of groups 2 to 5 so the largest group can be tested against
            // them together.
            int otherColorSum = 0;
            for (int i = 1; i <= colorList.Count - 1; i++)
            {
                otherColorSum += colorList[i].Item1;
            }

            // The top group is used only when it holds more pixels than the other kept groups
            // combined; otherwise the second group is used. For example, counts 500, 200, 100 give
            // 500 > 300, so the top color wins. A one-color image has one group and an other-sum
            // of 0, so it always takes this branch.
            if (colorList[0].Item1 > otherColorSum)
            {
                linearBrush.GradientStops.Add(new System.Windows.Media.GradientStop(Color.FromArgb(255, (byte)colorList[0].Item2, (byte)colorList[0].Item3, (byte)colorList[0].Item4), 0.0));
                // The channels are scaled by 0.8 and truncated: 120 becomes 96 at the gradient's
                // bottom stop.
                linearBrush.GradientStops.Add(new System.Windows.Media.GradientStop(Color.FromArgb(255, (byte)(colorList[0].Item2 * lightFactor), (byte)(colorList[0].Item3 * lightFactor), (byte)(colorList[0].Item4 * lightFactor)), 1.0));
            }
            else
            {
                linearBrush.GradientStops.Add(new System.Windows.Media.GradientStop(Color.FromArgb(255, (byte)colorList[1].Item2, (byte)colorList[1].Item3, (byte)colorList[1].Item4), 0.0));
                linearBrush.GradientStops.Add(new System.Windows.Media.GradientStop(Color.FromArgb(255, (byte)(colorList[1].Item2 * lightFactor), (byte)(colorList[1].Item3 * lightFactor), (byte)(colorList[1].Item4 * lightFactor)), 1.0));
            }
            return linearBrush;
        }

        /// <summary>
        /// Opens the background panel and selects the radio button that matches the saved mode.
        /// </summary>
        private void Uc_gl_btn_background_Click(object sender, RoutedEventArgs e)
        {
            // The main UI hides its header while the panel is open; Apply and Cancel both send
            // ShowHeader to undo this.
            API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("HideHeader"));
            uc_gamebackground.Visibility = System.Windows.Visibility.Visible;

            byte[] bytes = DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes("GetGLIndividualBGSetting"));
            string value = System.Text.Encoding.UTF8.GetString(bytes);
            // Any reply other than "0" or "1" falls back to per-game mode, the same as "0".
            if (value == "0")
            {
                IndividualBackgroundRadioButton.IsChecked = true;
                IndividualBackgroundRadioButton.Focus();
            }
            else if (value == "1")
            {
                UniversalBackgroundRadioButton.IsChecked = true;
                UniversalBackgroundRadioButton.Focus();
            }
            else
            {
                IndividualBackgroundRadioButton.IsChecked = true;
                IndividualBackgroundRadioButton.Focus();
            }
        }

        /// <summary>
        /// Adds one picture tile to photoManager. backgroundImagePath is the picture, and
        /// foregroundImagePath is the overlay icon; AddPhotoMethod passes the theme's delete icon
        /// here.
        /// </summary>
        private void AddCustomBorder(string backgroundImagePath, string foregroundImagePath)
        {
            // Puts a 5-pixel accent border on the add button, which the radio-button Click
            // handlers later reset to 0.
            add_photo_btn.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ED3825"));
            add_photo_btn.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#242424"));
            add_photo_btn.BorderThickness = new System.Windows.Thickness(5);

            var wrappedImage = new ContentControl
            {
                Style = (Style)FindResource("DeletableContentStyle"),
                Focusable = false
            };

            var converter = new System.Windows.Media.ImageSourceConverter();
            ImageBrush brush = new ImageBrush(converter.ConvertFromString(backgroundImagePath) as ImageSource);
            // The tile's template binds to these two properties by name, so an anonymous object is
            // enough as DataContext.
            wrappedImage.DataContext = new 
            {
                BackgroundImageSource = converter.ConvertFromString(backgroundImagePath) as ImageSource,
                ForegroundImageSource = converter.ConvertFromString(foregroundImagePath) as ImageSource
            };
            // The tile goes after every existing child, which keeps the panel order equal to the
            // order of the saved JSON list that DeletePhoto relies on.
            photoManager.Children.Add(wrappedImage);

            // Applying the template now creates its named parts, so FindName below can find the
            // images right after the tile is added.
            wrappedImage.ApplyTemplate();

            Image imageElement = wrappedImage.Template.FindName("BackgroundImage", wrappedImage) as Image;
            if (imageElement != null)
            {
                try
                {
                    // Screen readers get the file name without folder or extension, for example
                    // "Background Picture: sky" for sky.jpg.
                    string name = System.IO.Path.GetFileNameWithoutExtension(backgroundImagePath);
                    AutomationProperties.SetName(imageElement, "Background Picture: " + name);
                }
                catch (Exception ex)
                {
                    // If the path cannot be parsed, the whole path string is used as the
                    // accessible name instead.
                    AutomationProperties.SetName(imageElement, "Background Picture: " + backgroundImagePath);
                    System.Console.WriteLine(ex.Message);
                }
            }

            Image imageElement2 = wrappedImage.Template.FindName("ForegroundImage", wrappedImage) as Image;
            if (imageElement2 != null)
            {
                try
                {
                    string name = System.IO.Path.GetFileNameWithoutExtension(foregroundImagePath);
                    AutomationProperties.SetName(imageElement2, "Foreground Picture: " + name);
                }
                catch (Exception ex)
                {
                    AutomationProperties.SetName(imageElement2, "Foreground Picture: " + foregroundImagePath);
                    System.Console.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Saves the mode chosen on the panel, shows the matching background, then closes the
        /// panel.
        /// </summary>
        private void Uc_gl_btn_background_Apply_Click(object sender, RoutedEventArgs e)
        {
            if (IndividualBackgroundRadioButton.IsChecked == true)
            {
                DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes("SetGLIndividualBGSetting :0"));
                try
                {
                    // The slideshow timer is stopped before the per-game background is shown so it
                    // cannot replace that background on its next tick.
                    dt_bg_dynamic_custom_timer.Stop();
                    // Shows the selected game's background; with no selection the index is -1, and
                    // the exception is caught and written to the console.
                    UpdateBackground(Manipulate_GL_Items[listView_GL.SelectedIndex], null);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
            }
            else if(UniversalBackgroundRadioButton.IsChecked == true)
            {
                DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes("SetGLIndividualBGSetting :1"));
                LoggerToFile.WriteAsync("SetGLIndividualBGSetting: 1");
                // Shared mode needs at least one picture. With none, the choice is reverted to
                // per-game and "0" is saved, so the mode that was just written is overwritten.
                if (_customBgPaths.Count > 0)
                {
                    dt_bg_dynamic_custom_timer.Stop();
                    if (_customBgPaths.Count > 0)
                    {
                        // Shows the picture at the current slideshow position; the timer is
                        // restarted only when there are at least two pictures to cycle through.
                        UpdateBackground(null, _customBgPaths[_currentCustomBgIndex].CustomBGAutoPlayImageSource);
                        if (_customBgPaths.Count > 1)
                        {
                            dt_bg_dynamic_custom_timer.Start();
                        }
                    }
                }
                else
                {
                    IndividualBackgroundRadioButton.IsChecked = true;
                    DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes("SetGLIndividualBGSetting :0"));
                }
            }

            uc_gamebackground.Visibility = System.Windows.Visibility.Hidden;
            API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ShowHeader"));
            // Focus returns to the button that opened the panel, so keyboard users stay in place.
            uc_gl_btn_background.Focus();
        }

        /// <summary>
        /// Closes the panel without saving: it reads the saved mode again and restores both the
        /// radio selection and the background that go with it.
        /// </summary>
        private void Uc_gl_btn_background_Cancel_Click(object sender, RoutedEventArgs e)
        {
            byte[] bytes = DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes("GetGLIndividualBGSetting"));
            string value = System.Text.Encoding.UTF8.GetString(bytes);
            if (value == "0")
            {
                IndividualBackgroundRadioButton.IsChecked = true;
                try
                {
                    dt_bg_dynamic_custom_timer.Stop();
                    UpdateBackground(Manipulate_GL_Items[listView_GL.SelectedIndex], null);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
            }
            else if (value == "1")
            {
                UniversalBackgroundRadioButton.IsChecked = true;
                try
                {
                    dt_bg_dynamic_custom_timer.Stop();
                    if (_customBgPaths.Count > 0)
                    {
                        UpdateBackground(null, _customBgPaths[_currentCustomBgIndex].CustomBGAutoPlayImageSource);
                        if (_customBgPaths.Count > 1)
                        {
                            dt_bg_dynamic_custom_timer.Start();
                        }
                    }
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                }
            }
            else
            {
                // Any reply other than "0" or "1" selects per-game mode, but the shown background
                // is left unchanged.
                IndividualBackgroundRadioButton.IsChecked = true;
            }

            uc_gamebackground.Visibility = System.Windows.Visibility.Hidden;
            API.SendDataToMainUI(System.Text.Encoding.UTF8.GetBytes("ShowHeader"));
            uc_gl_btn_background.Focus();
        }

        /// <summary>
        /// Enter or Space selects per-game mode; Escape and Page Down (Key.Next) act as Cancel and
        /// Apply by raising those buttons' Click events.
        /// </summary>
        private void Individual_RadioButton_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Space)
            {
                IndividualBackgroundRadioButton.IsChecked = true;
                // If a picture tile has focus, it loses it when the mode changes, so no tile stays
                // highlighted.
                foreach (var border in photoManager.Children)
                {
                    if (((System.Windows.UIElement)border).IsFocused)
                    {
                        Keyboard.ClearFocus();
                        break;
                    }
                }
            }

            else if (e.Key == System.Windows.Input.Key.Escape)
                uc_btn_background_cancel.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));

            else if (e.Key == System.Windows.Input.Key.Next)
                uc_btn_background_apply.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        /// <summary>
        /// Same key mapping as the per-game radio button, applied to shared mode.
        /// </summary>
        private void UniversalBackgroundRadioButton_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Space)
            {
                UniversalBackgroundRadioButton.IsChecked = true;
                foreach (var border in photoManager.Children)
                {
                    if (((System.Windows.UIElement)border).IsFocused)
                    {
                        Keyboard.ClearFocus();
                        break;
                    }
                }
            }

            else if (e.Key == System.Windows.Input.Key.Escape)
                uc_btn_background_cancel.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));


            else if (e.Key == System.Windows.Input.Key.Next)
                uc_btn_background_apply.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        /// <summary>
        /// Up moves to the per-game radio button. Down goes to Cancel only while the picture panel
        /// is disabled; otherwise normal navigation moves into the pictures.
        /// </summary>
        private void UniversalBackgroundRadioButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                Keyboard.ClearFocus();
                IndividualBackgroundRadioButton.Focus();
            }
            else if(e.Key == Key.Down)
            {
                if (!photoManager.IsEnabled)
                    uc_btn_background_cancel.Focus();
            }
        }

        /// <summary>
        /// Focus moves to the shared-mode radio button at Input priority, after the current key
        /// event has finished routing, so the default navigation of this key cannot pull focus
        /// elsewhere.
        /// </summary>
        private void IndividualBackgroundRadioButton_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Down)
            {
                Keyboard.ClearFocus();
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    UniversalBackgroundRadioButton.Focus();
                }), DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// Removes the add button's border and clears focus from any picture tile when shared mode
        /// is chosen with the mouse.
        /// </summary>
        private void UniversalBackgroundRadioButton_Click(object sender, RoutedEventArgs e)
        {
            add_photo_btn.BorderThickness = new System.Windows.Thickness(0);
            foreach (var border in photoManager.Children)
            {
                if (((System.Windows.UIElement)border).IsFocused)
                {
                    Keyboard.ClearFocus();
                    break;
                }
            }
        }

        private void IndividualBackgroundRadioButton_Click(object sender, RoutedEventArgs e)
        {
            add_photo_btn.BorderThickness = new System.Windows.Thickness(0);
        }

        /// <summary>
        /// Hides the add button's template focus border; the null check covers a template that has
        /// no element of that name.
        /// </summary>
        private void Add_photo_btn_LostFocus(object sender, RoutedEventArgs e)
        {
            Border border = (Border)add_photo_btn.Template.FindName("focusBorder", add_photo_btn);
            if (border != null)
            {
                border.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ED3825"));
                border.BorderThickness = new System.Windows.Thickness(0);
            }
        }

        /// <summary>
        /// Shows the same template border at 5 pixels while the add button has focus.
        /// </summary>
        private void Add_photo_btn_GotFocus(object sender, RoutedEventArgs e)
        {
            Border border = (Border)add_photo_btn.Template.FindName("focusBorder", add_photo_btn);
            if (border != null)
            {
                border.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ED3825"));
                border.BorderThickness = new System.Windows.Thickness(5);
            }
        }

        /// <summary>
        /// Escape and Page Down act as Cancel and Apply. Because Key.Enter and Key.Return are the
        /// same value, the last test lets only Enter fall through to delete the picture.
        /// </summary>
        private void DeleteButton_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                uc_btn_background_cancel.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                return;
            }
            else if (e.Key == System.Windows.Input.Key.Next)
            {
                uc_btn_background_apply.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
                return;
            }
            else if (e.Key != System.Windows.Input.Key.Enter || e.Key != System.Windows.Input.Key.Return)
                return;

            DeletePhoto(sender);
        }

        private void DeleteButton_Click(object sender, MouseButtonEventArgs e)
        {
            DeletePhoto(sender);
        }

        /// <summary>
        /// Removes one picture tile and its saved entry, then refreshes the shared slideshow if
        /// that mode is saved.
        /// </summary>
        private void DeletePhoto(object sender)
        {
            try
            {
                // The timer is stopped first so no tick can show a picture while the list is being
                // changed.
                dt_bg_dynamic_custom_timer.Stop();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            System.Windows.Controls.Image deleteImage = sender as System.Windows.Controls.Image;
            if (deleteImage != null)
            {
                // 找到包含此按鈕的ContentControl
                DependencyObject parent = deleteImage;
                // The delete icon sits inside the tile's template, so the code walks up the visual
                // tree to the nearest ContentControl, which is the tile created by
                // AddCustomBorder.
                while (parent != null && !(parent is System.Windows.Controls.ContentControl))
                {
                    parent = System.Windows.Media.VisualTreeHelper.GetParent(parent);
                }

                ContentControl wrappedImage = parent as ContentControl;
                if (wrappedImage != null)
                {
                    int index = photoManager.Children.IndexOf(wrappedImage);
                    photoManager.Children.Remove(wrappedImage);
                    // Focus moves to the add button because the focused tile has just been removed
                    // from the panel.
                    add_photo_btn.Focus();

                    List<CustomBGItem> imageList = File.Exists(pathOfDynamicBGLoopPlayFile) ? JsonConvert.DeserializeObject<List<CustomBGItem>>(File.ReadAllText(pathOfDynamicBGLoopPlayFile, Encoding.UTF8)) : null;
                    if (imageList == null)
                        imageList = new List<CustomBGItem>();
                    try
                    {
                        // Panel children sit one place after their entries in the saved list, so
                        // child 1 maps to list item 0. An index of 0, or one past the end, throws;
                        // the exception is caught and the list is written back unchanged.
                        imageList.RemoveAt(index - 1);
                    }
                    catch (Exception ex)
                    {
                        System.Console.WriteLine(ex.Message);
                    }

                    // The in-memory slideshow list is replaced, and bg_reverse is reset so the
                    // slideshow starts again in its forward state.
                    _customBgPaths = gl_customBG_Items.ToList();
                    bg_reverse = false;
                    var temp1 = new ObservableCollection<CustomBGItem>(imageList);
                    var temp2 = JsonConvert.SerializeObject(temp1);
                    try
                    {
                        File.WriteAllText(pathOfDynamicBGLoopPlayFile, temp2, System.Text.Encoding.UTF8);
                    }
                    catch (Exception ex)
                    {
                        // If the file cannot be written, the same JSON is sent to the component
                        // loader with the SetDynamicBGData prefix instead.
                        DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes("SetDynamicBGData:" + temp2));
                        LoggerToFile.WriteAsync("Failed: " + ex.Message + ".");
                    }
                }
            }

            try
            {
                // Only shared mode ("1") restarts the slideshow; if _currentCustomBgIndex no
                // longer fits the shorter list, the exception is caught here.
                byte[] bytes = DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes("GetGLIndividualBGSetting"));
                string value = System.Text.Encoding.UTF8.GetString(bytes);
                if (value == "1")
                {
                    dt_bg_dynamic_custom_timer.Stop();
                    if (_customBgPaths.Count > 0)
                    {
                        UpdateBackground(null, _customBgPaths[_currentCustomBgIndex].CustomBGAutoPlayImageSource);
                        if (_customBgPaths.Count > 1)
                        {
                            dt_bg_dynamic_custom_timer.Start();
                        }
                    }
                }
                else
                {
                    dt_bg_dynamic_custom_timer.Stop();
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Enter opens the picture dialog; Escape and Page Down act as Cancel and Apply.
        /// </summary>
        private void Add_photo_btn_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter || e.Key == System.Windows.Input.Key.Return)
            {
                AddPhotoMethod();
            }
            else if (e.Key == System.Windows.Input.Key.Escape)
                uc_btn_background_cancel.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            else if (e.Key == System.Windows.Input.Key.Next)
                uc_btn_background_apply.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        /// <summary>
        /// Lets the user pick a picture file, adds it to the shared list unless it is already
        /// there, then refreshes the slideshow the same way DeletePhoto does.
        /// </summary>
        private void AddPhotoMethod()
        {
            try
            {
                dt_bg_dynamic_custom_timer.Stop();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }

            // Stays empty if the registry read fails; an empty value is not "0", so that case is
            // handled like the default value "1".
            string tmpDeviceStatus = "";
            bool writeResult;
            try
            {
                tmpDeviceStatus = API.GetRegValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\OsdEditor", "DeviceStatusUserSet", "1").ToString();
            }
            catch(Exception ex)
            {
                LoggerToFile.WriteAsync("GetRegValue failed:" + ex.Message + ".");
            }
            // A DialogOP flag of "1" is written through the named-pipe client before the dialog
            // opens; both dialog outcomes write "0" afterwards.
            writeResult = NativeNamedPipeClient.WriteRegistry(NativeNamedPipeClient.RegistryRoot.LocalMachine, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\", "DialogOP", "1");
            LoggerToFile.WriteAsync(string.Format("Set DialogOP 1 before OP: {0}.", writeResult));

            // For any device status other than "0", the device is switched to desktop mode while
            // the dialog is open and switched back after it closes.
            if ("0" != tmpDeviceStatus)
            {
                var tmpResult2 = API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToDesktopMode"));
                LoggerToFile.WriteAsync("GoToDesktopMode command returns: " + Encoding.UTF8.GetString(tmpResult2));
            }

            _wnd_openDialog = new WndOpenDialog(2);
            _wnd_openDialog.Owner = Application.Current.MainWindow;
            // Blocks until the dialog closes; bResult is true only when a file was chosen.
            _wnd_openDialog.ShowDialog();
            if (_wnd_openDialog.bResult == true)
            {
                writeResult = NativeNamedPipeClient.WriteRegistry
                    (NativeNamedPipeClient.RegistryRoot.LocalMachine, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\", "DialogOP", "0");
                LoggerToFile.WriteAsync(string.Format("Set DialogOP 1 before OP: {0}.", writeResult));
                if ("0" != tmpDeviceStatus)
                {
                    var tmpResult2 = API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToPELRAVELMode"));
                    LoggerToFile.WriteAsync("GoToPELRAVELMode command returns: " + Encoding.UTF8.GetString(tmpResult2));
                }

                string filename = _wnd_openDialog.filename;

                // Starts empty, so when no JSON file exists yet the new list holds only the chosen
                // picture.
                ObservableCollection<CustomBGItem> imageList = new ObservableCollection<CustomBGItem>();

                var newList = new List<CustomBGItem>(imageList);
                
                string autoPlayNewCustomImage = "";
                var customTheme = API.GetTheme();
                string deletebuttion = "";
                // The tile's overlay icon follows the theme; for any other theme the path stays
                // empty.
                if (customTheme == API.CustomTheme.Dark)
                    deletebuttion = "pack://application:,,,/UC_GameLibrary;component/Images/btn_gamebg_delete.png";
                else if (customTheme == API.CustomTheme.Light)
                    deletebuttion = "pack://application:,,,/UC_GameLibrary;component/Images/Light/btn_gamebg_delete.png";

                string newfile = "";

                bool bDuplicate = false;
                if (File.Exists(pathOfDynamicBGLoopPlayFile))
                {
                    List<CustomBGItem> existingList = JsonConvert.DeserializeObject<List<CustomBGItem>>(File.ReadAllText(pathOfDynamicBGLoopPlayFile, Encoding.UTF8));
                    if (existingList != null)
                    {
                        newList = existingList;
                        foreach (var item in existingList)
                        {
                            // Duplicates are found by exact string match on the path, so the same
                            // file written with different letter case or separators counts as new.
                            if (item.CustomBGAutoPlayImageSource == filename)
                            {
                                bDuplicate = true;
                                break;
                            }
                        }

                        if(!bDuplicate)
                        {
                            var newImg = new CustomBGItem { CustomBGAutoPlayImageSource = filename };
                            existingList.Add(newImg);
                            newList = existingList;

                            newfile = filename;
                            // The tile is added only for a new picture, which keeps the panel in
                            // step with the saved list.
                            AddCustomBorder(newfile, deletebuttion);

                            string temp1 = JsonConvert.SerializeObject(new ObservableCollection<CustomBGItem>(existingList));
                            try
                            {
                                File.WriteAllText(pathOfDynamicBGLoopPlayFile, temp1, Encoding.UTF8);
                            }
                            catch (Exception ex)
                            {
                                DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes("SetDynamicBGData:" + temp1));
                                LoggerToFile.WriteAsync("Failed: " + ex.Message + ".");
                            }
                        }
                    }
                }
                else
                {
                    // No file yet: the list is created with this one picture and written out, with
                    // the same component-loader fallback if the write fails.
                    var newImg = new CustomBGItem { CustomBGAutoPlayImageSource = filename };
                    newList.Add(newImg);

                    AddCustomBorder(filename, deletebuttion);

                    string temp2 = JsonConvert.SerializeObject(newList);
                    try
                    {
                        File.WriteAllText(pathOfDynamicBGLoopPlayFile, temp2, Encoding.UTF8);
                    }
                    catch (Exception ex)
                    {
                        DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes("SetDynamicBGData:" + temp2));
                        LoggerToFile.WriteAsync("Failed: " + ex.Message + ".");
                    }
                }

                // A duplicate leaves newList as the saved list, so the slideshow list keeps its
                // pictures.
                _customBgPaths = newList.ToList();
                // Resetting bg_reverse makes the slideshow restart in its forward state over the
                // updated list.
                bg_reverse = false;
            }
            else
            {
                writeResult = NativeNamedPipeClient.WriteRegistry
                    (NativeNamedPipeClient.RegistryRoot.LocalMachine, @"SOFTWARE\WOW6432Node\PELRAVEL\PELRAVEL Center M\", "DialogOP", "0");
                LoggerToFile.WriteAsync(string.Format("Set DialogOP 0 before OP: {0}.", writeResult));
                if ("0" != tmpDeviceStatus)
                {
                    var tmpResult2 = API.SendDataToAPI("ControlMode", Encoding.UTF8.GetBytes("GoToPELRAVELMode"));
                    LoggerToFile.WriteAsync("GoToPELRAVELMode command returns: " + Encoding.UTF8.GetString(tmpResult2));
                }
            }

            try
            {
                // Runs whether or not a file was chosen, because the timer was stopped at the
                // start and must be restarted in shared mode.
                byte[] bytes = DataCenter.componentLoader.SendData(System.Text.Encoding.UTF8.GetBytes("GetGLIndividualBGSetting"));
                string value = System.Text.Encoding.UTF8.GetString(bytes);
                if (value == "1")
                {
                    dt_bg_dynamic_custom_timer.Stop();
                    if (_customBgPaths.Count > 0)
                    {
                        UpdateBackground(null, _customBgPaths[_currentCustomBgIndex].CustomBGAutoPlayImageSource);
                        if (_customBgPaths.Count > 1)
                        {
                            dt_bg_dynamic_custom_timer.Start();
                        }
                    }
                }
                else
                {
                    dt_bg_dynamic_custom_timer.Stop();
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Clicking a picture moves focus to Apply and does not select the picture.
        /// </summary>
        private void BackgroundImageMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Image)
            {
                uc_btn_background_apply.Focus();
            }
        }

        /// <summary>
        /// With only one child in photoManager there are no picture tiles, so Left or Down go
        /// straight to Apply; otherwise normal navigation moves into the pictures.
        /// </summary>
        private void Add_photo_btn_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Left || e.Key == Key.Down)
            {
                if (photoManager.Children.Count <= 1)
                {
                    uc_btn_background_apply.Focus();
                }
            }
            else if (e.Key == Key.Up)
            {
                Keyboard.ClearFocus();
                // Focus moves to the shared-mode radio button after this key event finishes
                // routing, as in the per-game radio button's Down handler.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    UniversalBackgroundRadioButton.Focus();
                }), DispatcherPriority.Input);
            }
        }

        /// <summary>
        /// Up returns to the shared-mode radio button. Escape raises Cancel, and Page Down raises
        /// this button's own Click, so it acts as Apply.
        /// </summary>
        private void Uc_btn_background_apply_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Up)
            {
                Keyboard.ClearFocus();
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    UniversalBackgroundRadioButton.Focus();
                }), DispatcherPriority.Input);
            }
            else if (e.Key == Key.Escape)
                uc_btn_background_cancel.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
            else if (e.Key == Key.Next)
                uc_btn_background_apply.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }
    }
}
