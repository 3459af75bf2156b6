/*
 * Runs a controller calibration screen as a state machine in SwitchTo, moving from Ready through
 * Horizontal, Stick and Trigger to Finish, with a Complete pause between steps. Each animated step
 * loads a numbered PNG sequence into _BitmapImageList and attaches CompositionTarget.Rendering.
 * That handler draws one frame per render callback, but only after the BackgroundWorker loop has
 * set isRendering, so the worker's sleep in milliseconds (currFPS) sets the pace. The same worker
 * loop polls shared DataCenter flags to decide when a step is done, and it posts the next SwitchTo
 * back to the UI thread. Unloading or switching to Ready cancels the worker, releases the frames,
 * restores the entry screen's bottom buttons and, if a run was started, sends the cancel messages.
 */
using SharedData;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Management;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace UC_ControlMode
{
    /// <summary>
    /// UC_Calibration.xaml 的互動邏輯
    /// </summary>
    public partial class UC_Calibration : UserControl
    {
        /// <summary>
        /// Frames for the current step, or null when no sequence is loaded. The animated SwitchTo
        /// cases replace it with 91 progress frames, 30 trigger frames or 39 finish frames. Stick,
        /// Ready and the worker's cleanup set it back to null.
        /// </summary>
        private ObservableCollection<BitmapImage> _BitmapImageList = null;
        /// <summary>
        /// Created on the first Loaded and reused for every later run. It supports cancellation,
        /// which SwitchTo(Ready) and the worker's own Finish branch use to end it.
        /// </summary>
        private BackgroundWorker bw_Rendering;
        /// <summary>
        /// Index of the next frame the rendering handler will show. Once it equals the frame count,
        /// the handler applies the step's end-of-sequence rule instead of drawing. The worker also
        /// reads it to time the trigger count overlay.
        /// </summary>
        private int currIndex;
        /// <summary>
        /// Despite the name, this is a delay in milliseconds that the worker sleeps between frame
        /// grants. 30 gives at most about 33 frames per second and 40 about 25. The value 60 is
        /// used in Stick, where nothing is drawn and the worker only polls.
        /// </summary>
        private int currFPS;
        /// <summary>
        /// Number of completed passes through the trigger sequence. Values 0 to 2 select count
        /// image 1 to 3; on the third completion the worker resets it and pauses.
        /// </summary>
        private int iTriggrLoop;
        /// <summary>
        /// Set when Horizontal is entered while a cancelled worker has not yet exited, so that
        /// bw_RunWorkerCompleted starts it again.
        /// </summary>
        private bool isRestartPending;
        /// <summary>
        /// Handshake between the two threads: the worker sets it once per pass and the rendering
        /// handler clears it after acting. As a result, at most one frame advance happens per
        /// worker pass, however often WPF renders.
        /// </summary>
        public bool isRendering;
        /// <summary>
        /// Set by the rendering handler when a Complete or Finish sequence has played to its end.
        /// The worker clears it and acts on it once.
        /// </summary>
        public bool isCompleted;
        /// <summary>
        /// The step entered before a Complete pause. SwitchTo(Complete) leaves it unchanged, so
        /// after the pause the worker reads it to choose Stick (after Horizontal) or Trigger (after
        /// Stick).
        /// </summary>
        public eCalibrationStep lastStep;
        /// <summary>
        /// The running step, read by the worker thread, the rendering handler and the key handler.
        /// </summary>
        public eCalibrationStep currStep;

        /// <summary>
        /// Builds the XAML content, then fits the start button to its localized label.
        /// </summary>
        public UC_Calibration()
        {
            InitializeComponent();

            var finalText = this.TryFindResource("T_CM_Calibration_Start") as string;
            var tempTextBlock = new TextBlock()
            {
                Text = finalText,
                TextWrapping = TextWrapping.NoWrap, // 重要：確保單行測量
                FontSize = 34
            };

            // 4. 執行 Measure 和 Arrange 讓 TextBlock 計算其理想大小和實際大小
            tempTextBlock.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
            tempTextBlock.Arrange(new Rect(tempTextBlock.DesiredSize));

            // 5. 獲取文字的實際渲染寬度
            double textActualWidth = tempTextBlock.ActualWidth;
            // The label is measured on one line at font size 34. If it is wider than 255, the
            // button becomes the text width plus 40, and its left margin keeps the button's centre
            // at 1030 + 275/2 = 1167.5. For a 300-wide label the button is 340 wide and its left
            // edge is 1030 - (340 - 275) / 2 = 997.5.
            if (textActualWidth > 255)
            {
                bt_Start.Width = textActualWidth + 40;
                bt_Start.Margin = new Thickness(1030 - ((bt_Start.Width - 275) / 2), 909, 0, 0);
            }
        }

        /// <summary>
        /// Adapts the layout for 8-inch screens: the height becomes 1200, model _1T91 gets its own
        /// background and trigger images, and every other model gets the _8 images. It also creates
        /// the worker and resets the step caption colours.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            //Set 8 Style
            if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
            {
                this.Height = 1200;
                grid_content.Height = 1200;
                if(img_Calibration_BG != null)
                {
                    if (DataCenter.currentModel == eModelName._1T91)
                    {
                        img_Calibration_BG.Source = this.TryFindResource("PNG_Calibration_BG_1T91") as BitmapImage;
                    }
                    else
                    {
                        img_Calibration_BG.Source = this.TryFindResource("PNG_Calibration_BG_8") as BitmapImage;
                    }
                }
                if (img_Calibration_Trigger != null)
                {
                    if (DataCenter.currentModel == eModelName._1T91)
                    {
                        img_Calibration_Trigger.Source = this.TryFindResource("PNG_Calibration_Trigger_1T91") as BitmapImage;
                    }
                    else
                    {
                        img_Calibration_Trigger.Source = this.TryFindResource("PNG_Calibration_Trigger_8") as BitmapImage;
                    }
                }
            }
            
            // Reloading the control reuses the same worker, so bw_DoWork and bw_RunWorkerCompleted
            // are attached only once.
            if (bw_Rendering == null)
            {
                bw_Rendering = new BackgroundWorker();
                bw_Rendering.WorkerSupportsCancellation = true;
                bw_Rendering.DoWork += new DoWorkEventHandler(bw_DoWork);
                bw_Rendering.RunWorkerCompleted += bw_RunWorkerCompleted;
            }
            // All four step captions start in grey E6E6E6. SwitchTo(Ready) later sets the first
            // caption to white.
            tb_Step1.Foreground = (Brush)new BrushConverter().ConvertFrom("#E6E6E6");
            tb_Step2.Foreground = (Brush)new BrushConverter().ConvertFrom("#E6E6E6");
            tb_Step3.Foreground = (Brush)new BrushConverter().ConvertFrom("#E6E6E6");
            tb_Step4.Foreground = (Brush)new BrushConverter().ConvertFrom("#E6E6E6");

        }

        /// <summary>
        /// SwitchTo(Ready) cancels the worker, detaches the rendering handler and sends the cancel
        /// messages if a run was started. If the step is already Ready, it does nothing.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            SwitchTo(eCalibrationStep.Ready);
        }

        /// <summary>
        /// Swallows Tab (which also covers Ctrl+Tab and Shift+Tab), OemBackTab and a Left Shift
        /// press in every step except Trigger. Keyboard focus therefore cannot be moved with them
        /// outside Trigger; in Trigger these keys pass through.
        /// </summary>
        private void UserControl_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // 檢查按下的是否為 Tab, Ctrl+Tab, 或 Shift+Tab
            if (e.Key == Key.Tab || e.Key == Key.OemBackTab || e.Key == Key.LeftShift)
            {
                //在Trigger On/Off Step 要禁止Tab切換焦點
                if (currStep != eCalibrationStep.Trigger)
                {
                    // 攔截此鍵盤事件，防止焦點改變
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Worker loop that paces the animation and watches for step completion. Each pass checks
        /// for cancellation, grants one frame through isRendering, sleeps currFPS milliseconds,
        /// then acts on the current step. UI work goes through the Dispatcher because this code
        /// runs off the UI thread. The loop only ends through cancellation, so every exit sets
        /// e.Cancel and leads to bw_RunWorkerCompleted.
        /// </summary>
        private void bw_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                // Cancellation is checked only here, at the top of a pass. After CancelAsync, the
                // current sleep and step action still finish, which is why Horizontal can find the
                // worker still busy.
                if (bw_Rendering.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                // Set before the sleep, so the rendering handler may draw one frame at any time
                // during it; the next pass grants the next frame.
                isRendering = true;
                System.Threading.Thread.Sleep(currFPS);



                // In Stick nothing is drawn. The worker only polls isLS_Done and isRS_Done, and it
                // calls SwitchTo through the shared DataCenter._UC_Calibration reference.
                if (currStep == eCalibrationStep.Stick)
                {
                    // Posted at Render priority. The check repeats each pass until the posted
                    // SwitchTo(Complete) changes currStep.
                    if(DataCenter.isLS_Done && DataCenter.isRS_Done)
                    {
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            DataCenter._UC_Calibration.SwitchTo(eCalibrationStep.Complete);
                        }), DispatcherPriority.Render);
                    }
                }
                else if (currStep == eCalibrationStep.Trigger)
                {
                    // The finish flag is cleared here, before posting, so one finish signal
                    // produces one switch to Finish.
                    if (DataCenter.isCalibratiionFinish)
                    {
                        DataCenter.isCalibratiionFinish = false;
                        // The posted action checks IsLoaded again, because the control may have
                        // been unloaded and reset to Ready between posting and running. In that
                        // case it only logs.
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // 【Thread Debug Log】詳細記錄執行時的狀態
                            if (DataCenter._UC_Calibration == null || !this.IsLoaded)
                            {
                                DataCenter.Log(string.Format("[BeginInvoke Skip] IsLoaded={0} (Calibration is null or not loaded)", this.IsLoaded));
                                return;
                            }

                            DataCenter.Log(string.Format("[BeginInvoke Finish] IsLoaded={0} | bw_IsBusy={1}", this.IsLoaded, bw_Rendering?.IsBusy));
                            SwitchTo(eCalibrationStep.Finish);

                            // 強制將焦點轉移至返回按鈕，避免焦點滯留在已 Unloaded 的物件上
                            DataCenter._UC_Entry.rb_Calibration.Focus();
                            DataCenter.Log("[BeginInvoke Finish] Done - rb_Calibration.Focus() called");
                        }), DispatcherPriority.Render);
                    }
                    else
                    {
                        // Count overlay: during passes 0, 1 and 2 of the 30-frame sequence, count
                        // image 1, 2 or 3 is shown when the next frame index reaches 4 and hidden
                        // when it reaches 29. Between two checks the handler advances the index by
                        // at most one, so neither index is skipped.
                        if (iTriggrLoop == 0)
                        {
                            if (currIndex == 4)
                            {
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    img_Calibration_Trigger_Count.Source = this.TryFindResource("PNG_Calibration_Trigger_Count_1") as BitmapImage;
                                    img_Calibration_Trigger_Count.Visibility = Visibility.Visible;
                                }), DispatcherPriority.Render);
                            }
                            else if (currIndex == 29)
                            {
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    img_Calibration_Trigger_Count.Visibility = Visibility.Collapsed;
                                }), DispatcherPriority.Render);
                            }
                        }
                        else if (iTriggrLoop == 1)
                        {
                            if (currIndex == 4)
                            {
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    img_Calibration_Trigger_Count.Source = this.TryFindResource("PNG_Calibration_Trigger_Count_2") as BitmapImage;
                                    img_Calibration_Trigger_Count.Visibility = Visibility.Visible;
                                }), DispatcherPriority.Render);
                            }
                            else if (currIndex == 29)
                            {
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    img_Calibration_Trigger_Count.Visibility = Visibility.Collapsed;
                                }), DispatcherPriority.Render);
                            }
                        }
                        else if (iTriggrLoop == 2)
                        {
                            if (currIndex == 4)
                            {
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    img_Calibration_Trigger_Count.Source = this.TryFindResource("PNG_Calibration_Trigger_Count_3") as BitmapImage;
                                    img_Calibration_Trigger_Count.Visibility = Visibility.Visible;
                                }), DispatcherPriority.Render);
                            }
                            else if (currIndex == 29)
                            {
                                Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    img_Calibration_Trigger_Count.Visibility = Visibility.Collapsed;
                                }), DispatcherPriority.Render);
                            }
                        }
                        else
                        {
                            //timer Stop
                            iTriggrLoop = 0;
                            // After the third pass, the counter resets and the handler is detached
                            // synchronously with Invoke, so no frame is drawn during the
                            // one-second pause. The sequence then restarts at frame 0, and the
                            // handler is reattached only if no cancellation arrived during the
                            // pause.
                            Dispatcher.Invoke(new Action(() =>
                            {
                                CompositionTarget.Rendering -= CompositionTarget_Rendering;
                            }));
                            Thread.Sleep(1000);
                            // Reset while the handler is detached, so the UI thread is not
                            // advancing the index at the same time.
                            currIndex = 0;
                            if (!bw_Rendering.CancellationPending)
                            {
                                Dispatcher.Invoke(new Action(() =>
                                {
                                    //timer Start
                                    CompositionTarget.Rendering += CompositionTarget_Rendering;
                                }));
                            }
                        }
                    }
                }
                else if (currStep == eCalibrationStep.Complete)
                {
                    // Complete waits until the handler reports that the 39 finish frames have
                    // played. The last frame stays on screen, because currIndex stops at the
                    // count.
                    if (isCompleted)
                    {
                        isCompleted = false;
                        // Invoke rather than BeginInvoke, so the handler is already off when the
                        // three-second hold starts.
                        Dispatcher.Invoke(new Action(() =>
                        {
                            CompositionTarget.Rendering -= CompositionTarget_Rendering;
                        }));
                        // The three-second hold blocks only the worker. A cancellation during the
                        // hold is seen at the top of the next pass.
                        Thread.Sleep(3000);
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            // Checked when the posted action runs, because the control may have
                            // been unloaded during the hold; in that case no further step is
                            // entered.
                            if (DataCenter._UC_Calibration == null || !DataCenter._UC_Calibration.IsLoaded)
                            {
                                return;
                            }
                            // lastStep still names the step that just finished. Any value other
                            // than Horizontal or Stick leaves the screen on Complete.
                            if (lastStep == eCalibrationStep.Horizontal)
                            {
                                SwitchTo(eCalibrationStep.Stick);
                            }
                            else if (lastStep == eCalibrationStep.Stick)
                            {
                                SwitchTo(eCalibrationStep.Trigger);
                            }
                        }), DispatcherPriority.Render);
                    }
                }
                else if (currStep == eCalibrationStep.Finish)
                {
                    // Once the 39 finish frames have played, the handler is detached, the frames
                    // are released and the worker cancels itself. It exits at the top of its next
                    // pass, and the last frame stays shown.
                    if (isCompleted)
                    {
                        isCompleted = false;
                        Dispatcher.Invoke(new Action(() =>
                        {
                            CompositionTarget.Rendering -= CompositionTarget_Rendering;
                        }));

                        if (_BitmapImageList != null)
                        {
                            _BitmapImageList.Clear();
                            _BitmapImageList = null;
                        }
                        if (bw_Rendering != null)
                        {
                            if (bw_Rendering.IsBusy)
                            {
                                bw_Rendering.CancelAsync();
                            }
                        }
                    }
                }
            }
        }


        /// <summary>
        /// BackgroundWorker raises this on the thread that called RunWorkerAsync, which here is the
        /// UI thread.
        /// </summary>
        private void bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A new run that started before this worker exited restarts it and keeps its frames.
            if (isRestartPending)
            {
                isRestartPending = false;
                // If the user has already returned to Ready, the pending restart is dropped and
                // the frames are released like a normal exit.
                if (currStep != eCalibrationStep.Ready)
                {
                    bw_Rendering.RunWorkerAsync();
                    return;
                }
            }
            // On a normal exit the frames are released, so the next step loads its own.
            if (_BitmapImageList != null)
            {
                _BitmapImageList.Clear();
                _BitmapImageList = null;
            }
        }

        /// <summary>
        /// Called by WPF once per rendered frame, but it acts only when the worker has set
        /// isRendering, so its pace follows currFPS. While frames remain, it shows frame currIndex
        /// on the trigger image in Trigger, or on Image_Processing otherwise, sizes the Image to
        /// the bitmap and advances. At the end of a sequence each step applies its own rule.
        /// isRendering is cleared in either case.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            if (isRendering)
            {
                // Each SwitchTo case that attaches this handler loads the list first.
                if (currIndex < _BitmapImageList.Count)
                {
                    if (currStep == eCalibrationStep.Trigger)
                    {
                        img_Calibration_Trigger.Source = _BitmapImageList[currIndex];
                        img_Calibration_Trigger.Width = img_Calibration_Trigger.Source.Width;
                        img_Calibration_Trigger.Height = img_Calibration_Trigger.Source.Height;
                    }
                    else
                    {
                        Image_Processing.Source = _BitmapImageList[currIndex];
                        Image_Processing.Width = Image_Processing.Source.Width;
                        Image_Processing.Height = Image_Processing.Source.Height;
                    }
                    currIndex++;
                }
                else
                {
                    //Calibration_Motion
                    if (currStep == eCalibrationStep.Horizontal)
                    {
                        // Horizontal loops its 91 frames until DataCenter.isMotion_Done is set.
                        // The flag is checked only at the end of a pass, so the switch to Complete
                        // waits for the current pass to finish.
                        if (!DataCenter.isMotion_Done)
                        {
                            currIndex = 0;
                        }
                        else
                        {
                            DataCenter._UC_Calibration.SwitchTo(eCalibrationStep.Complete);
                        }
                    }
                    else if (currStep == eCalibrationStep.Trigger)
                    {
                        // Trigger loops continuously, counting passes for the worker's count
                        // overlay.
                        currIndex = 0;
                        iTriggrLoop++;
                    }
                    else if (currStep == eCalibrationStep.Complete)
                    {
                        // Complete and Finish stop on their last frame and hand control to the
                        // worker through isCompleted.
                        isCompleted = true;
                    }
                    else if (currStep == eCalibrationStep.Finish)
                    {
                        isCompleted = true;
                    }
                    else
                    {
                        // Any other step that has frames simply loops them.
                        currIndex = 0;
                    }
                }
                isRendering = false;
            }
        }

        #region Func
        /// <summary>
        /// Start acts only from Ready, so clicks during a run do nothing.
        /// </summary>
        private void Bt_Start_Click(object sender, RoutedEventArgs e)
        {
            if (currStep == eCalibrationStep.Ready)
            {
                SwitchTo(eCalibrationStep.Horizontal);

                //Send to SyncUI
                if (!DataCenter.isCalibrating)
                {
                    // The flag is set before sending, so even if a send throws, a later Ready
                    // still sends CalibrationOFF and CancelCalibrate. Send errors are only logged,
                    // and the screen stays in Horizontal.
                    DataCenter.isCalibrating = true;
                    DataCenter.Log("UC_Calibration - StartCalibrate");
                    try
                    {
                        API.SendDataToMainUI(Encoding.UTF8.GetBytes("CalibrationON"));
                        DataCenter._communicator.EnqueueData(Encoding.UTF8.GetBytes("StartCalibrate"));
                    }
                    catch (Exception ex)
                    {
                        DataCenter.Log("An error occurred: " + ex.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Enters a calibration step on the UI thread. It sets currStep (and lastStep, except for
        /// Complete), reloads the step's frames and delay, recolours the step markers, updates
        /// texts and positions, and adjusts the entry screen's bottom buttons. Trigger, Finish and
        /// Complete detach the rendering handler before attaching it, while Horizontal relies on
        /// Ready having detached it. Horizontal also starts the worker.
        /// </summary>
        public void SwitchTo(eCalibrationStep step)
        {
            switch (step)
            {
                case eCalibrationStep.Ready:
                    // Guarded so that repeated calls, such as Unloaded after an earlier Ready, do
                    // nothing.
                    if (currStep != eCalibrationStep.Ready)
                    {
                        // Frame drawing is stopped before the list is released.
                        isRendering = false;
                        if (_BitmapImageList != null)
                        {
                            _BitmapImageList.Clear();
                            _BitmapImageList = null;
                        }
                        lastStep = eCalibrationStep.Ready;
                        currStep = eCalibrationStep.Ready;
                        // The worker exits at its next cancellation check, which can come after
                        // this method has returned.
                        CompositionTarget.Rendering -= CompositionTarget_Rendering;
                        if (bw_Rendering != null)
                        {
                            if (bw_Rendering.IsBusy)
                            {
                                bw_Rendering.CancelAsync();
                            }
                        }
                        currIndex = 0;
                        // Pacing and pass count are cleared; Horizontal sets its own delay when a
                        // new run starts.
                        currFPS = 0;
                        iTriggrLoop = 0;

                        //Init UI
                        Image_Processing.Visibility = Visibility.Hidden;
                        //Step
                        br_Step1.Visibility = Visibility.Collapsed;
                        br_Step1.Background = (Brush)new BrushConverter().ConvertFrom("#E63026");
                        tb_Step1.Foreground = (Brush)new BrushConverter().ConvertFrom("#FFFFFF");
                        br_Step2.Visibility = Visibility.Collapsed;
                        br_Step2.Background = (Brush)new BrushConverter().ConvertFrom("#636363");
                        tb_Step2.Foreground = (Brush)new BrushConverter().ConvertFrom("#E6E6E6");
                        br_Step3.Visibility = Visibility.Collapsed;
                        br_Step3.Background = (Brush)new BrushConverter().ConvertFrom("#636363");
                        tb_Step3.Foreground = (Brush)new BrushConverter().ConvertFrom("#E6E6E6");
                        br_Step4.Visibility = Visibility.Collapsed;
                        br_Step4.Background = (Brush)new BrushConverter().ConvertFrom("#636363");
                        tb_Step4.Foreground = (Brush)new BrushConverter().ConvertFrom("#E6E6E6");

                        //Title
                        br_Calibration_Title.Margin = new Thickness(466, 269, 0, 0);
                        tb_Calibration_Title.Text = this.TryFindResource("T_CM_Calibration_Title") as string;
                        //Status
                        br_Calibration_Status.Margin = new Thickness(466, 767, 0, 0);
                        tb_Calibration_Status.Text = this.TryFindResource("T_CM_Calibration_Desc") as string;
                        if (img_Calibration_BG != null)
                        {
                            // The background returns to 1032 x 352, with the image chosen by model
                            // first and 8-inch screen second. Loaded checks screen size first, but
                            // on 8-inch screens both choose the same image for each model.
                            img_Calibration_BG.Width = 1032;
                            img_Calibration_BG.Height = 352;
                            if(DataCenter.currentModel == eModelName._1T91)
                            {
                                img_Calibration_BG.Source = this.TryFindResource("PNG_Calibration_BG_1T91") as BitmapImage;
                            }
                            else if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
                            {
                                img_Calibration_BG.Source = this.TryFindResource("PNG_Calibration_BG_8") as BitmapImage;
                            }
                            else
                            {
                                img_Calibration_BG.Source = this.TryFindResource("PNG_Calibration_BG") as BitmapImage;
                            }
                            img_Calibration_BG.Margin = new Thickness(657, 365, 0, 0);
                            img_Calibration_BG.Visibility = Visibility.Visible;
                        }
                        img_Calibration_Stick_Left.Visibility = Visibility.Collapsed;
                        img_Calibration_Circle_Left.Visibility = Visibility.Collapsed;
                        img_Calibration_Stick_Right.Visibility = Visibility.Collapsed;
                        img_Calibration_Circle_Right.Visibility = Visibility.Collapsed;
                        img_Calibration_Trigger.Visibility = Visibility.Collapsed;
                        img_Calibration_Trigger_Count.Visibility = Visibility.Collapsed;
                        //Hint
                        bt_Start.Visibility = Visibility.Visible;
                        //Back
                        DataCenter._UC_Entry.bt_Select.Visibility = Visibility.Visible;
                        DataCenter._UC_Entry.bt_icon_A.Visibility = Visibility.Visible;

                        DataCenter._UC_Entry.bt_Back.Content = this.TryFindResource("T_CM_Back") as string;
                        DataCenter._UC_Entry.bt_Back.Visibility = Visibility.Visible;
                        Grid.SetColumn(DataCenter._UC_Entry.bt_Back, 4);
                        DataCenter._UC_Entry.bt_icon_B.Visibility = Visibility.Visible;
                        Grid.SetColumn(DataCenter._UC_Entry.bt_icon_B, 6);
                        
                        // Column 0 of the entry screen's bottom grid is sized to the Select label,
                        // measured on one line at font size 36. Horizontal and Finish do the same
                        // with Exit and Select.
                        var Column = DataCenter._UC_Entry.grid_Bottom_Button.ColumnDefinitions;
                        string finalText = this.TryFindResource("T_CM_Select") as string;
                        var tempTextBlock = new TextBlock()
                        {
                            Text = finalText,
                            TextWrapping = TextWrapping.NoWrap, // 重要：確保單行測量
                            FontSize = 36
                        };

                        // 4. 執行 Measure 和 Arrange 讓 TextBlock 計算其理想大小和實際大小
                        tempTextBlock.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                        tempTextBlock.Arrange(new Rect(tempTextBlock.DesiredSize));

                        // 5. 獲取文字的實際渲染寬度
                        double textActualWidth = tempTextBlock.ActualWidth;
                        Column[0].Width = new GridLength(textActualWidth);

                        // Every completion flag is cleared, so a later run cannot finish a step on
                        // stale values.
                        DataCenter.isMotion_Done = false;
                        DataCenter.isLS_Done = false;
                        DataCenter.isRS_Done = false;
                        DataCenter.isLT_Done = false;
                        DataCenter.isRT_Done = false;

                        //Send Cancel Command
                        if (DataCenter.isCalibrating)
                        {
                            // The cancel pair is sent only if Start sent the start pair. The flag
                            // is cleared first so the pair goes out once, and errors are logged
                            // without stopping the reset.
                            DataCenter.isCalibrating = false;
                            DataCenter.Log("UC_Calibration Switch To Ready - CancelCalibrate");
                            try
                            {
                                API.SendDataToMainUI(Encoding.UTF8.GetBytes("CalibrationOFF"));
                                DataCenter._communicator.EnqueueData(Encoding.UTF8.GetBytes("CancelCalibrate"));
                            }
                            catch (Exception ex)
                            {
                                DataCenter.Log("An error occurred: " + ex.ToString());
                            }
                        }
                        // A finish signal that arrives after cancellation is discarded.
                        DataCenter.isCalibratiionFinish = false;
                    }
                    break;
                case eCalibrationStep.Horizontal:
                    // Horizontal clears every completion flag, then shows all four step markers,
                    // with step 1 active in the colours Ready set.
                    DataCenter.isMotion_Done = false;
                    DataCenter.isLS_Done = false;
                    DataCenter.isRS_Done = false;
                    DataCenter.isLT_Done = false;
                    DataCenter.isRT_Done = false;
                    lastStep = eCalibrationStep.Horizontal;
                    currStep = eCalibrationStep.Horizontal;

                    //Init UI
                    br_Step1.Visibility = Visibility.Visible;
                    br_Step2.Visibility = Visibility.Visible;
                    br_Step3.Visibility = Visibility.Visible;
                    br_Step4.Visibility = Visibility.Visible;


                    // Loaded only when absent: 91 frames from the current theme folder, named with
                    // a two-digit index, so i = 7 gives effects_in progress07.png.
                    if (_BitmapImageList == null)
                    {
                        _BitmapImageList = new ObservableCollection<BitmapImage>();
                        for (int i = 0; i < 91; i++)
                        {
                            BitmapImage bfInfo = new BitmapImage(new Uri(string.Format("Images/{0}/Calibration/Progress/effects_in progress{1:00}.png", DataCenter.str_CurrentTheme, i), UriKind.RelativeOrAbsolute));
                            _BitmapImageList.Add(bfInfo);
                        }
                    }

                    currIndex = 0;
                    // At 30 ms per frame, one pass of 91 frames takes at least about 2.7 s.
                    currFPS = 30;

                    //Title
                    tb_Calibration_Title.Text = this.TryFindResource("T_CM_Calibration_Motion") as string;
                    //Status
                    tb_Calibration_Status.Text = this.TryFindResource("T_CM_Calibration_Motion_Desc") as string;
                    br_Calibration_Title.Margin = new Thickness(466, 325, 0, 0);
                    br_Calibration_Status.Margin = new Thickness(466, 817, 0, 0);
                    img_Calibration_BG.Margin = new Thickness(657, 418, 0, 0);
                    Image_Processing.Margin = new Thickness(1078, 454, 0, 0);
                    Image_Processing.Visibility = Visibility.Visible;
                    //Back
                    DataCenter._UC_Entry.bt_Select.Visibility = Visibility.Collapsed;

                    DataCenter._UC_Entry.bt_Back.Content = this.TryFindResource("T_CM_Exit") as string;
                    DataCenter._UC_Entry.bt_icon_A.Visibility = Visibility.Collapsed;
                    DataCenter._UC_Entry.bt_icon_B.Visibility = Visibility.Collapsed;

                    // The bottom bar becomes a single Exit button: Select and the A/B icons are
                    // hidden, and Back is relabelled and moved to column 0, sized to the measured
                    // Exit label.
                    var exitColumn = DataCenter._UC_Entry.grid_Bottom_Button.ColumnDefinitions;
                    string exitText = this.TryFindResource("T_CM_Exit") as string;
                    var exitTempTextBlock = new TextBlock()
                    {
                        Text = exitText,
                        TextWrapping = TextWrapping.NoWrap, // 重要：確保單行測量
                        FontSize = 36
                    };

                    // 4. 執行 Measure 和 Arrange 讓 TextBlock 計算其理想大小和實際大小
                    exitTempTextBlock.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    exitTempTextBlock.Arrange(new Rect(exitTempTextBlock.DesiredSize));
                    double exitTextActualWidth = exitTempTextBlock.ActualWidth;
                    exitColumn[0].Width = new GridLength(exitTextActualWidth);

                    Grid.SetColumn(DataCenter._UC_Entry.bt_Back, 0);

                    //Hint
                    bt_Start.Visibility = Visibility.Collapsed;

                    // Attached without a prior removal, relying on Ready having detached the
                    // handler.
                    CompositionTarget.Rendering += new EventHandler(CompositionTarget_Rendering);
                    // RunWorkerAsync throws if the worker is still busy. A worker cancelled by an
                    // earlier Ready may not have exited yet if the user restarts right away, so
                    // in that case the worker is started again when it completes.
                    if (bw_Rendering.IsBusy)
                    {
                        // bw_RunWorkerCompleted clears this flag and calls RunWorkerAsync if the
                        // step is still not Ready.
                        isRestartPending = true;
                    }
                    else
                    {
                        bw_Rendering.RunWorkerAsync();
                    }

                    break;
                case eCalibrationStep.Stick:
                    // Stick resets the stick and trigger flags but not isMotion_Done, and swaps
                    // the progress animation for static stick images. The worker keeps running and
                    // polls the stick flags every 60 ms.
                    DataCenter.isLS_Done = false;
                    DataCenter.isRS_Done = false;
                    DataCenter.isLT_Done = false;
                    DataCenter.isRT_Done = false;
                    lastStep = eCalibrationStep.Stick;
                    currStep = eCalibrationStep.Stick;

                    //Init UI
                    Image_Processing.Visibility = Visibility.Hidden;
                    img_Calibration_BG.Visibility = Visibility.Collapsed;
                    img_Calibration_Stick_Left.Visibility = Visibility.Visible;
                    img_Calibration_Circle_Left.Visibility = Visibility.Visible;
                    img_Calibration_Stick_Right.Visibility = Visibility.Visible;
                    img_Calibration_Circle_Right.Visibility = Visibility.Visible;
                    //Rendering
                    CompositionTarget.Rendering -= CompositionTarget_Rendering;
                    // The frames are released. The handler stays detached until SwitchTo(Complete)
                    // loads the finish frames and reattaches it.
                    if (_BitmapImageList != null)
                    {
                        _BitmapImageList.Clear();
                        _BitmapImageList = null;
                    }
                    //Params
                    currIndex = 0;
                    currFPS = 60;
                    //Title
                    tb_Calibration_Title.Text = this.TryFindResource("T_CM_Calibration_Stick") as string;
                    //Status
                    tb_Calibration_Status.Text = this.TryFindResource("T_CM_Calibration_Stick_Desc") as string;
                    br_Calibration_Status.Margin = new Thickness(466, 903, 0, 0);

                    //Step
                    if (DataCenter.str_CurrentTheme == "Light")
                    {
                        // Step 1 is marked done in theme colours (black on the Light theme, light
                        // grey otherwise), and step 2 becomes the active red marker. Trigger and
                        // Finish repeat this for the next pair.
                        br_Step1.Background = (Brush)new BrushConverter().ConvertFrom("#000000");
                        tb_Step1.Foreground = (Brush)new BrushConverter().ConvertFrom("#FFFFFF");
                    }
                    else
                    {
                        br_Step1.Background = (Brush)new BrushConverter().ConvertFrom("#E6E6E6");
                        tb_Step1.Foreground = (Brush)new BrushConverter().ConvertFrom("#707070");
                    }
                    br_Step2.Background = (Brush)new BrushConverter().ConvertFrom("#E63026");
                    tb_Step2.Foreground = (Brush)new BrushConverter().ConvertFrom("#FFFFFF");
                    break;
                case eCalibrationStep.Trigger:
                    // Trigger clears only the trigger flags, releases any previous sequence and
                    // loads 30 frames. The folder is chosen by model _1T91 first, then by 8-inch
                    // screen size, otherwise the default.
                    DataCenter.isLT_Done = false;
                    DataCenter.isRT_Done = false;
                    lastStep = eCalibrationStep.Trigger;
                    currStep = eCalibrationStep.Trigger;

                    //Init UI
                    Image_Processing.Visibility = Visibility.Hidden;
                    CompositionTarget.Rendering -= CompositionTarget_Rendering;
                    if (_BitmapImageList != null)
                    {
                        _BitmapImageList.Clear();
                        _BitmapImageList = null;
                    }


                    if (_BitmapImageList == null)
                    {
                        _BitmapImageList = new ObservableCollection<BitmapImage>();
                        for (int i = 0; i < 30; i++)
                        {
                            if (DataCenter.currentModel == eModelName._1T91)
                            {
                                BitmapImage bfInfo = new BitmapImage(new Uri(string.Format("Images/{0}/Calibration/Trigger_1T91/effects_trigger{1:00}.png", DataCenter.str_CurrentTheme, i), UriKind.RelativeOrAbsolute));
                                _BitmapImageList.Add(bfInfo);
                            }
                            else if(DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
                            {
                                BitmapImage bfInfo = new BitmapImage(new Uri(string.Format("Images/{0}/Calibration/Trigger_8/effects_trigger{1:00}.png", DataCenter.str_CurrentTheme, i), UriKind.RelativeOrAbsolute));
                                _BitmapImageList.Add(bfInfo);
                            }
                            else
                            {
                                BitmapImage bfInfo = new BitmapImage(new Uri(string.Format("Images/{0}/Calibration/Trigger/effects_trigger{1:00}.png", DataCenter.str_CurrentTheme, i), UriKind.RelativeOrAbsolute));
                                _BitmapImageList.Add(bfInfo);
                            }
                        }
                    }

                    // At 30 ms per frame, one trigger pass takes at least 0.9 s. The count overlay
                    // covers frames 4 to 29 of each pass.
                    currIndex = 0;
                    currFPS = 30;
                    //Step
                    if (DataCenter.str_CurrentTheme == "Light")
                    {
                        br_Step2.Background = (Brush)new BrushConverter().ConvertFrom("#000000");
                        tb_Step2.Foreground = (Brush)new BrushConverter().ConvertFrom("#FFFFFF");
                    }
                    else
                    {
                        br_Step2.Background = (Brush)new BrushConverter().ConvertFrom("#E6E6E6");
                        tb_Step2.Foreground = (Brush)new BrushConverter().ConvertFrom("#707070");
                    }
                    br_Step3.Background = (Brush)new BrushConverter().ConvertFrom("#E63026");
                    tb_Step3.Foreground = (Brush)new BrushConverter().ConvertFrom("#FFFFFF");

                    //Title
                    tb_Calibration_Title.Text = this.TryFindResource("T_CM_Calibration_Trigger") as string;
                    //Status
                    tb_Calibration_Status.Text = this.TryFindResource("T_CM_Calibration_Trigger_Desc") as string;
                    br_Calibration_Status.Margin = new Thickness(466, 903, 0, 0);

                    img_Calibration_Stick_Left.Visibility = Visibility.Collapsed;
                    img_Calibration_Circle_Left.Visibility = Visibility.Collapsed;
                    img_Calibration_Stick_Right.Visibility = Visibility.Collapsed;
                    img_Calibration_Circle_Right.Visibility = Visibility.Collapsed;

                    // Set background object
                    if (img_Calibration_BG != null)
                    {
                        // The background is resized for the trigger artwork; model _1T91 is placed
                        // at top 405 and the others at 429.
                        img_Calibration_BG.Width = 1020;
                        img_Calibration_BG.Height = 408;
                        if (DataCenter.currentModel == eModelName._1T91)
                        {
                            img_Calibration_BG.Source = this.TryFindResource("PNG_Calibration_Trigger_1T91") as BitmapImage;
                            img_Calibration_BG.Margin = new Thickness(654, 405, 0, 0);
                        }
                        else
                        {
                            img_Calibration_BG.Source = DataCenter.screenSize == DataCenter.ScreenSize.Inch8 ? this.TryFindResource("PNG_Calibration_Trigger_8") as BitmapImage : this.TryFindResource("PNG_Calibration_Trigger") as BitmapImage;
                            img_Calibration_BG.Margin = new Thickness(654, 429, 0, 0);
                        }
                        img_Calibration_BG.Visibility = Visibility.Visible;
                    }
                    img_Calibration_Trigger.Margin = new Thickness(709, 347, 0, 0);
                    // Frame 0 is shown at once, without waiting for the worker's first pass. The
                    // handler starts at currIndex 0 and draws it again.
                    img_Calibration_Trigger.Source = _BitmapImageList[0];
                    img_Calibration_Trigger.Width = img_Calibration_Trigger.Source.Width;
                    img_Calibration_Trigger.Height = img_Calibration_Trigger.Source.Height;
                    img_Calibration_Trigger.Visibility = Visibility.Visible;
                    //Rendering
                    CompositionTarget.Rendering += new EventHandler(CompositionTarget_Rendering);

                    break;
                case eCalibrationStep.Finish:
                    // Logs which element holds keyboard focus when Finish is entered. The log
                    // shows None when nothing has focus, otherwise the type name and element Name,
                    // with NoName when the element is not a FrameworkElement.
                    var finishkeyboardtarget = Keyboard.FocusedElement;
                    string foucessName = "None";
                    if (finishkeyboardtarget != null)
                    {
                        string type = finishkeyboardtarget.GetType().Name;
                        string name = (finishkeyboardtarget as FrameworkElement)?.Name ?? "NoName";
                        foucessName = type + "(" + name + ")";
                    }
                    
                    DataCenter.Log(string.Format("[SwitchTo Finish] IsLoaded={0} | FocusedElement={1}", this.IsLoaded, foucessName));

                    // Finish sets both step fields, detaches the handler and loads the 39 finish
                    // frames at 40 ms each, which takes at least about 1.6 s.
                    lastStep = eCalibrationStep.Finish;
                    currStep = eCalibrationStep.Finish;
                    CompositionTarget.Rendering -= CompositionTarget_Rendering;
                    if (_BitmapImageList != null)
                    {
                        _BitmapImageList.Clear();
                        _BitmapImageList = null;
                    }
                    if (_BitmapImageList == null)
                    {
                        _BitmapImageList = new ObservableCollection<BitmapImage>();
                        for (int i = 0; i < 39; i++)
                        {
                            BitmapImage bfInfo = new BitmapImage(new Uri(string.Format("Images/{0}/Calibration/Finish/effects_finish{1:00}.png", DataCenter.str_CurrentTheme, i), UriKind.RelativeOrAbsolute));
                            _BitmapImageList.Add(bfInfo);
                        }
                    }
                    currIndex = 0;
                    currFPS = 40;
                    // The trigger artwork and count overlay are hidden, and the finish animation
                    // plays on Image_Processing.
                    img_Calibration_Trigger.Visibility = Visibility.Collapsed;
                    img_Calibration_Trigger_Count.Visibility = Visibility.Collapsed;
                    //Step
                    if (DataCenter.str_CurrentTheme == "Light")
                    {
                        br_Step3.Background = (Brush)new BrushConverter().ConvertFrom("#000000");
                        tb_Step3.Foreground = (Brush)new BrushConverter().ConvertFrom("#FFFFFF");
                    }
                    else
                    {
                        br_Step3.Background = (Brush)new BrushConverter().ConvertFrom("#E6E6E6");
                        tb_Step3.Foreground = (Brush)new BrushConverter().ConvertFrom("#707070");
                    }
                    br_Step4.Background = (Brush)new BrushConverter().ConvertFrom("#E63026");
                    tb_Step4.Foreground = (Brush)new BrushConverter().ConvertFrom("#FFFFFF");
                    //Title
                    br_Calibration_Title.Margin = new Thickness(466, 325, 0, 0);
                    tb_Calibration_Title.Text = this.TryFindResource("T_CM_Calibration_Title") as string;
                    //Status
                    br_Calibration_Status.Margin = new Thickness(466, 818, 0, 0);
                    tb_Calibration_Status.Text = this.TryFindResource("T_CM_Calibration_Complete") as string;
                    if (img_Calibration_BG != null)
                    {
                        img_Calibration_BG.Width = 1032;
                        img_Calibration_BG.Height = 352;
                        if (DataCenter.currentModel == eModelName._1T91)
                        {
                            img_Calibration_BG.Source = this.TryFindResource("PNG_Calibration_BG_1T91") as BitmapImage;
                        }
                        else if (DataCenter.screenSize == DataCenter.ScreenSize.Inch8)
                        {
                            img_Calibration_BG.Source = this.TryFindResource("PNG_Calibration_BG_8") as BitmapImage;
                        }
                        else
                        {
                            img_Calibration_BG.Source = this.TryFindResource("PNG_Calibration_BG") as BitmapImage;
                        }
                        img_Calibration_BG.Margin = new Thickness(657, 418, 0, 0);
                    }
                    // Frame 0 is shown at once and the Image is sized to it. The handler attached
                    // at the end starts from index 0.
                    Image_Processing.Source = _BitmapImageList[0];
                    Image_Processing.Width = Image_Processing.Source.Width;
                    Image_Processing.Height = Image_Processing.Source.Height;
                    Image_Processing.Margin = new Thickness(1078, 454, 0, 0);
                    Image_Processing.Visibility = Visibility.Visible;
                    //Back
                    DataCenter._UC_Entry.bt_Select.Visibility = Visibility.Visible;
                    DataCenter._UC_Entry.bt_icon_A.Visibility = Visibility.Visible;

                    // The bottom bar is restored as Ready does it: Select and both icons visible,
                    // Back relabelled and placed in column 4 with its icon in column 6, and column
                    // 0 sized to the Select label.
                    DataCenter._UC_Entry.bt_Back.Content = this.TryFindResource("T_CM_Back") as string;
                    DataCenter._UC_Entry.bt_Back.Visibility = Visibility.Visible;
                    Grid.SetColumn(DataCenter._UC_Entry.bt_Back, 4);
                    DataCenter._UC_Entry.bt_icon_B.Visibility = Visibility.Visible;
                    Grid.SetColumn(DataCenter._UC_Entry.bt_icon_B, 6);

                    var FinishColumn = DataCenter._UC_Entry.grid_Bottom_Button.ColumnDefinitions;
                    string finalFinishText = this.TryFindResource("T_CM_Select") as string;
                    var finaltempTextBlock = new TextBlock()
                    {
                        Text = finalFinishText,
                        TextWrapping = TextWrapping.NoWrap, // 重要：確保單行測量
                        FontSize = 36
                    };

                    // 4. 執行 Measure 和 Arrange 讓 TextBlock 計算其理想大小和實際大小
                    finaltempTextBlock.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    finaltempTextBlock.Arrange(new Rect(finaltempTextBlock.DesiredSize));

                    // 5. 獲取文字的實際渲染寬度
                    double finaltextActualWidth = finaltempTextBlock.ActualWidth;
                    FinishColumn[0].Width = new GridLength(finaltextActualWidth);
                    //Rendering
                    CompositionTarget.Rendering += new EventHandler(CompositionTarget_Rendering);

                    break;
                case eCalibrationStep.Complete:
                    // Coming from Stick, the handler was already removed when Stick was entered.
                    // The other caller is the Horizontal end-of-pass rule, where it is detached
                    // here. lastStep is not changed, so after the hold the worker knows which step
                    // follows.
                    if (currStep != eCalibrationStep.Stick)
                    {
                        CompositionTarget.Rendering -= CompositionTarget_Rendering;
                    }
                    currStep = eCalibrationStep.Complete;
                    if (_BitmapImageList != null)
                    {
                        _BitmapImageList.Clear();
                        _BitmapImageList = null;
                    }
                    // Loads the same 39 finish frames Finish uses, played once. When they end, the
                    // handler sets isCompleted and the worker's Complete branch takes over.
                    if (_BitmapImageList == null)
                    {
                        _BitmapImageList = new ObservableCollection<BitmapImage>();
                        for (int i = 0; i < 39; i++)
                        {
                            BitmapImage bfInfo = new BitmapImage(new Uri(string.Format("Images/{0}/Calibration/Finish/effects_finish{1:00}.png", DataCenter.str_CurrentTheme, i), UriKind.RelativeOrAbsolute));
                            _BitmapImageList.Add(bfInfo);
                        }
                    }
                    currIndex = 0;
                    currFPS = 40;

                    Image_Processing.Source = _BitmapImageList[0];
                    Image_Processing.Width = Image_Processing.Source.Width;
                    Image_Processing.Height = Image_Processing.Source.Height;
                    Image_Processing.Margin = new Thickness(1078, 454, 0, 0);
                    Image_Processing.Visibility = Visibility.Visible;
                    // Only the status text changes; the title and step markers still show the step
                    // that just finished.
                    tb_Calibration_Status.Text = this.TryFindResource("T_CM_Calibration_Complete") as string;
                    CompositionTarget.Rendering += new EventHandler(CompositionTarget_Rendering);
                    break;
                default:
                    break;
            }
        }
        #endregion
    }


}
