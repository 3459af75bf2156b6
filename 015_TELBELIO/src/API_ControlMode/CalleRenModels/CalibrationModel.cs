/*
 * Runs a gamepad calibration session against the device proxy service and reports progress to the
 * main UI as text commands. Calibrate clears the per-input latches, subscribes to calibration-info
 * events, puts the device into calibration mode and starts a 100 ms timer that polls the
 * calibration status while connected. Each event forwards any input (motion, left or right stick,
 * left or right trigger) that newly reports calibrated, once per session. On an all-calibrated
 * report the handler completes calibration, saves the profile, unsubscribes, stops the timer and
 * tells the UI it finished. CancelCalibrate tears the same session down without completing it.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Threading;
using System.Text;

using TELBELIO.CalleRen.Core.Models;
using TELBELIO.CalleRen.Core.Services;
using TELBELIO.CalleRen.Core.Models.CommandModels;
using API_ControlMode;

namespace API_ControlMode.CalleRenModels
{
    public class CalibrationModel : BaseModel
    {
        DispatcherTimer dispatcherTimer;
        /// <summary>
        /// Public so the command dispatcher can block most commands while a session runs; it also
        /// gates the timer poll and the finishing step.
        /// </summary>
        public bool IsCalibrating = false;
        /// <summary>
        /// One latch per input, false until the device first reports that input calibrated, so each
        /// UI notification is sent once; Calibrate resets them all.
        /// </summary>
        private bool Motion = false;
        private bool LS = false;
        private bool RS = false;
        private bool LT = false;
        private bool RT = false;

        //
        // Properties
        //

        private DeviceProxyService Proxy
        {
            get
            {
                return AppServices.Instance.DeviceProxyService;
            }
        }

        private TELBELIO.CalleRen.Core.Models.ProfileModels.ProfileInfo Profile
        {
            get
            {
                return AppServices.Instance.CurrentProfile;
            }
        }

        //
        // Implementation
        //

        public CalibrationModel()
        {
            if (null == dispatcherTimer)
            {
                dispatcherTimer = new DispatcherTimer();
                // At 100 ms the status is polled about ten times a second; DispatcherTimer raises
                // Tick on the dispatcher of the thread that created this model.
                dispatcherTimer.Interval = TimeSpan.FromMilliseconds(100);
                dispatcherTimer.Tick += DispatcherTimer_Tick;
            }
        }

        private void DispatcherTimer_Tick(object sender, object e)
        {
            // The poll is skipped when no session runs or the device is disconnected; the timer
            // itself keeps ticking until it is stopped.
            if (!IsCalibrating || !AppServices.Instance.IsConnected)
            {
                return;
            }
            // Keep calibration continuing
            Proxy.SetCalibrationState(CalibrationMode.GET_CAL_STATUS);
        }

        private void Proxy_OnCalibrationInfoChanged(CalibrationInfo info)
        {
            // Only a false-to-true change sends a message; a later false report leaves the latch
            // set, so a flickering flag is not sent again.
            if (info.Motion && Motion != info.Motion)
            {
                Motion = info.Motion;
                // The send runs on a thread-pool task so the handler does not wait on the UI
                // channel; nothing awaits the task, so failures are logged inside it. The four
                // blocks below repeat this for LS, RS, LT and RT.
                var task = new Task(() => {
						try
						{
                			SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("TransferCommandToUIComponent;ControlMode;" +
                    			"CalibrationInfoChanged" + "|" + "Motion"));
						}
						catch (Exception ex)
						{
							DataCenter.Log("An error occurred: " + ex.ToString());
						}
                	});
                task.Start();
            }
            if (info.LS && LS != info.LS)
            {
                LS = info.LS;
                var task = new Task(() => {
						try
						{
                			SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("TransferCommandToUIComponent;ControlMode;" +
                    			"CalibrationInfoChanged" + "|" + "LS"));
						}
						catch (Exception ex)
						{
							DataCenter.Log("An error occurred: " + ex.ToString());
						}
					});
                task.Start();
            }
            if (info.RS && RS != info.RS)
            {
                RS = info.RS;
                var task = new Task(() => {
						try
						{
                			SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("TransferCommandToUIComponent;ControlMode;" +
                    			"CalibrationInfoChanged" + "|" + "RS"));
						}
						catch (Exception ex)
						{
							DataCenter.Log("An error occurred: " + ex.ToString());
						}
                	});
                task.Start();
            }
            if (info.LT && LT != info.LT)
            {
                LT = info.LT;
                var task = new Task(() => {
						try
						{
                			SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("TransferCommandToUIComponent;ControlMode;" +
                    			"CalibrationInfoChanged" + "|" + "LT"));
						}
						catch (Exception ex)
						{
							DataCenter.Log("An error occurred: " + ex.ToString());
						}
                	});
                task.Start();
            }
            if (info.RT && RT != info.RT)
            {
                RT = info.RT;
                var task = new Task(() => {
						try
						{
                			SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("TransferCommandToUIComponent;ControlMode;" +
                    			"CalibrationInfoChanged" + "|" + "RT"));  
						}
						catch (Exception ex)
						{
							DataCenter.Log("An error occurred: " + ex.ToString());
						}
                	});
                task.Start();
            }
            // Finishing needs both the calibration-mode flag and the all-calibrated flag in the
            // same report.
            if (info.IsCalibrationMode)
            {
                // When all calibration is complete
                if (info.AllCalibrated)
                {
                    Proxy.SetCalibrationState(CalibrationMode.CAL_COMPLETE);

                    // Waits for any profile load to end before saving: up to 30 checks 100 ms
                    // apart, so the event's thread can block for about 3 seconds; if loading is
                    // still under way after the last check, no save happens.
                    int timeOut = 0;
                    while (timeOut < 30)
                    {
                        timeOut++;
                        if (!AppServices.Instance.IsProfileLoading)
                        {
                            Proxy.SaveProfile();
                            break;
                        }
                        else
                        {
                            Thread.Sleep(100);
                        }
                    }

                    // Stop the timer & unregister event
                    if (IsCalibrating)
                    {
                        IsCalibrating = false;
                        Proxy.OnCalibrationInfoChanged -= Proxy_OnCalibrationInfoChanged;
                        dispatcherTimer?.Stop();

                        var task = new Task(() => {
								try
								{
                					SharedData.API.SendDataToMainUI(Encoding.UTF8.GetBytes("TransferCommandToUIComponent;ControlMode;" +
                    					"CalibrationFinished"));
								}
								catch (Exception ex)
								{
									DataCenter.Log("An error occurred: " + ex.ToString());
								}
                        	});
                        task.Start();
                    }
                }
            }
        }   // END: Proxy_OnCalibrationInfoChanged

        //
        // Public methods
        //
        public void Calibrate()
        {
            // The latches are cleared before subscribing, so a new session reports every input
            // again from scratch.
            IsCalibrating = true;
            Motion = false;
            LS = false;
            RS = false;
            LT = false;
            RT = false;

            // Register event
            Proxy.OnCalibrationInfoChanged += Proxy_OnCalibrationInfoChanged;
            // Enter calibration mode
            Proxy.SetCalibrationState(CalibrationMode.ENTER_CAL_MODE);

            // Start a timer
            dispatcherTimer?.Start();
        }

        public void CancelCalibrate()
        {
            // Clearing the flag first stops the timer's polling and keeps the finishing step from
            // running for a report that arrives during cancel.
            IsCalibrating = false;
            // Unregister event
            Proxy.OnCalibrationInfoChanged -= Proxy_OnCalibrationInfoChanged;
            // Cancel calibration mode
            Proxy.SetCalibrationState(CalibrationMode.CAL_CANCEL);

            // Stop a timer
            dispatcherTimer?.Stop();
        }
    }
}
