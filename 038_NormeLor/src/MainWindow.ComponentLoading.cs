/*
 * Runs the main window's start-up work that needs the window: header icons, a first-run consent
 * check, a deferred admin warning, then one loader per feature component, each tied to a
 * named-pipe client and started through its MainEntry. Loader references and MainEntry results are
 * then handed to the Settings, Connection and NewsAndUpdate loaders, which host child features.
 * Afterwards the window is either minimized (autorun while FSE is active) or raised and focused,
 * with a background thread retrying focus, and overlay prompts are chosen by which other overlays
 * are already visible. HideOsdEditorButton drops the OSD editor entry from the menu and updates
 * the focus margin shared under syncLockObj.
 */
using NamedPipeClientLib;
using NAudio.CoreAudioApi;
using NAudio.CoreAudioApi.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SharedData;
using static SharedData.Data;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Pipes;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Security.Principal;
using System.Threading;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using UC_AiEngine;
using UC_Battery;
using UC_Bluetooth;
using UC_Connection;
using UC_ControlMode;
using UC_GameLibrary;
using UC_GeneralSettings;
using UC_LiveUpdate;
using UC_MediaGallery;
using UC_MysticLight;
using UC_Nahimic;
using UC_NewsAndUpdate;
using UC_NoiseCancellation;
using UC_OsdEditor;
using UC_Service;
using UC_Settings;
using UC_Storage;
using UC_SystemInfo;
using UC_UserScenario;
using UC_Wifi;

namespace NormeLor
{
    public partial class MainWindow : Window, INotifyPropertyChanged, IMMNotificationClient
    {
        #region Init_needWindow
        private void Init_needWindow()
        {
            Log("Initialize Status bar icons.");
            Init_HeaderIcons();

            // The consent check runs before the admin warning is queued, so the GDPR grid
            // visibility it sets is what the deferred admin check sees.
            if (API.IsOobeMode())
            {
                Log("Check GDPR answers.");
                CheckGDPRAndAutoRun();
            }

            try
            {
                if (!SharedData.API.IsCurrentUserInAdminGroup())
                {
                    // Deferred at Input priority, so the visibility test runs after the current
                    // start-up code has finished setting up the GDPR grids; the admin warning is
                    // suppressed while either GDPR grid is visible.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (Grid_GDPR_1.Visibility != Visibility.Visible && Grid_GDPR_2.Visibility != Visibility.Visible)
                        {
                            Grid_NeedAdmin.Visibility = Visibility.Visible;
                            bool bRst = btn_NeedAdmin_warningMsg_Ok.Focus();
                            Log(string.Format("---- btn_NeedAdmin_warningMsg_Ok : Focus()= {0}", bRst));
                        }
                    }), System.Windows.Threading.DispatcherPriority.Input);
                }
            }
            catch (Exception exp)
            {
                Log("Exception on checking IsCurrentUserInAdminGroup. " + exp.Message);
            }

            #region Loading components

            Log("Loading components....");

            try
            {
                // Keys here must match every value from CmptNames used below, because the pipe
                // loop indexes this dictionary with those values and a missing key throws to the
                // outer catch, skipping all remaining wiring.
                mCmptLoaderPair.Add("Settings", new UC_Settings.ComponentLoader());
                mCmptLoaderPair.Add("UserScenario", new UC_UserScenario.ComponentLoader());
                mCmptLoaderPair.Add("ControlMode", new UC_ControlMode.ComponentLoader());
                mCmptLoaderPair.Add("OsdEditor", new UC_OsdEditor.ComponentLoader());
                mCmptLoaderPair.Add("Bluetooth", new UC_Bluetooth.ComponentLoader());
                mCmptLoaderPair.Add("Wifi", new UC_Wifi.ComponentLoader());
                mCmptLoaderPair.Add("Connection", new UC_Connection.ComponentLoader());
                mCmptLoaderPair.Add("NewsAndUpdate", new UC_NewsAndUpdate.ComponentLoader());
                mCmptLoaderPair.Add("AiEngine", new UC_AiEngine.ComponentLoader());
                mCmptLoaderPair.Add("MysticLight", new UC_MysticLight.ComponentLoader());
                mCmptLoaderPair.Add("Nahimic", new UC_Nahimic.ComponentLoader());
                mCmptLoaderPair.Add("NoiseCancellation", new UC_NoiseCancellation.ComponentLoader());
                mCmptLoaderPair.Add("MediaGallery", new UC_MediaGallery.ComponentLoader());
                mCmptLoaderPair.Add("SystemInfo", new UC_SystemInfo.ComponentLoader());
                mCmptLoaderPair.Add("Storage", new UC_Storage.ComponentLoader());
                mCmptLoaderPair.Add("LiveUpdate", new UC_LiveUpdate.ComponentLoader());
                mCmptLoaderPair.Add("Battery", new UC_Battery.ComponentLoader());
                mCmptLoaderPair.Add("Service", new UC_Service.ComponentLoader());
                mCmptLoaderPair.Add("GeneralSettings", new UC_GeneralSettings.ComponentLoader());

                // NOTE : We still want Wifi, Bluetooth, Connection and GeneralSettings use same component name.
                //        To do that, we make the trick on the NPS component names.

                mCmptNpcPair = new System.Collections.Generic.Dictionary<string, NamedPipeRpc.TORVITRO_NPC>();
                foreach (string sCmptName in TypeExtensions.GetAllValues(typeof(CmptNames)))
                {
                    // Pipe names are the prefix plus the loader's ComponentName with spaces
                    // stripped, e.g. a component named "Mystic Light" gives prefix +
                    // "MysticLight".
                    string npsName = NPS_Prefix + mCmptLoaderPair[sCmptName].ComponentName();
                    npsName = npsName.Replace(" ", "");

                    // Wifi, Bluetooth, GeneralSettings and Connection all reuse the name built
                    // from the Bluetooth loader, so these four loaders get separate client objects
                    // pointed at one shared server name.
                    if (sCmptName.Equals("Bluetooth") ||
                        sCmptName.Equals("Wifi") ||
                        sCmptName.Equals("GeneralSettings") ||
                        sCmptName.Equals("Connection"))
                    {
                        npsName = NPS_Prefix + mCmptLoaderPair["Bluetooth"].ComponentName();
                    }

                    mCmptNpcPair.Add(sCmptName, new NamedPipeRpc.TORVITRO_NPC(npsName));
                    // From here on, anything a loader raises through SendDataEvent is written to
                    // its own pipe client.
                    mCmptLoaderPair[sCmptName].SendDataEvent += mCmptNpcPair[sCmptName].Send;

                    if (!sCmptName.IgnoreCaseEquals("GameLibrary"))
                    {
                        // Each MainEntry result starts at 0, so a component whose MainEntry throws
                        // keeps 0 and the later copies into parent loaders still find a key.
                        mCmptMainEntryRstPair.Add(sCmptName, 0);
                    }
                }

                // Runs only after every pipe client is wired, so a MainEntry that sends data at
                // once already has a client; each call has its own try so one failing component
                // does not stop the rest. After this loop the results (copied as ints, a snapshot)
                // and loader references are handed to Settings, Connection and NewsAndUpdate.
                foreach (string sCmptName in TypeExtensions.GetAllValues(typeof(CmptNames)))
                {
                    try
                    {
                        if (!sCmptName.IgnoreCaseEquals("GameLibrary"))
                        {
                            Log("Start running MainEntry of " + sCmptName);
                            mCmptMainEntryRstPair[sCmptName] = mCmptLoaderPair[sCmptName].MainEntry();
                            Log(string.Format("Finish running MainEntry {0}, result={1}", sCmptName, mCmptMainEntryRstPair[sCmptName]));
                        }
                    }
                    catch (Exception ex)
                    {
                        Log("Exception on calling MainEntry of " + sCmptName + ". " + ex.Message);
                        Console.WriteLine("Exception on calling MainEntry of " + sCmptName + ". " + ex.Message);
                    }
                }

                ((UC_Settings.ComponentLoader)mCmptLoaderPair["Settings"]).CmptLoaderPair = new Dictionary<string, IComponentLoader>
                {
                    {"AiEngine",            mCmptLoaderPair["AiEngine"]},
                    {"MysticLight",         mCmptLoaderPair["MysticLight"]},
                    {"Nahimic",             mCmptLoaderPair["Nahimic"]},
                    {"NoiseCancellation",   mCmptLoaderPair["NoiseCancellation"]},
                    {"MediaGallery",        mCmptLoaderPair["MediaGallery"]},
                    {"SystemInfo",          mCmptLoaderPair["SystemInfo"]},
                    {"Storage",             mCmptLoaderPair["Storage"]},
                    {"Battery",             mCmptLoaderPair["Battery"]},
                    {"Service",             mCmptLoaderPair["Service"]},
                    {"GeneralSettings",     mCmptLoaderPair["GeneralSettings"]}
                };

                ((UC_Settings.ComponentLoader)mCmptLoaderPair["Settings"]).CmptMainEntryRstPair = new Dictionary<string, int>
                {
                    { "AiEngine",           mCmptMainEntryRstPair["AiEngine"] },
                    { "MysticLight",        mCmptMainEntryRstPair["MysticLight"] },
                    { "Nahimic",            mCmptMainEntryRstPair["Nahimic"] },
                    { "NoiseCancellation",  mCmptMainEntryRstPair["NoiseCancellation"] },
                    { "MediaGallery",       mCmptMainEntryRstPair["MediaGallery"] },
                    { "SystemInfo",         mCmptMainEntryRstPair["SystemInfo"] },
                    { "Storage",            mCmptMainEntryRstPair["Storage"] },
                    { "Battery",            mCmptMainEntryRstPair["Battery"] },
                    { "Service",            mCmptMainEntryRstPair["Service"] },
                    { "GeneralSettings",    mCmptMainEntryRstPair["GeneralSettings"] }
                };

                ((UC_Connection.ComponentLoader)mCmptLoaderPair["Connection"]).CmptLoaderPair = new Dictionary<string, IComponentLoader>
                {
                    {"Wifi",        mCmptLoaderPair["Wifi"]},
                    {"Bluetooth",   mCmptLoaderPair["Bluetooth"]}
                };

                ((UC_Connection.ComponentLoader)mCmptLoaderPair["Connection"]).CmptMainEntryRstPair = new Dictionary<string, int>
                {
                    { "Wifi",      mCmptMainEntryRstPair["Wifi"] },
                    { "Bluetooth", mCmptMainEntryRstPair["Bluetooth"] }
                };

                ((UC_NewsAndUpdate.ComponentLoader)mCmptLoaderPair["NewsAndUpdate"]).CmptLoaderPair = new Dictionary<string, IComponentLoader>
                {
                    { "LiveUpdate", mCmptLoaderPair["LiveUpdate"] }
                };

                ((UC_NewsAndUpdate.ComponentLoader)mCmptLoaderPair["NewsAndUpdate"]).CmptMainEntryRstPair = new Dictionary<string, int>
                {
                    { "LiveUpdate", mCmptMainEntryRstPair["LiveUpdate"] }
                };
            }
            catch (Exception ex)
            {
                Log("Exception on Loading components : " + ex.Message);
            }

            #endregion
            // Called once all component loaders are created and started.
            FlushMemory();

            // When launched by autorun while FSE is active, the window is kept minimized and not
            // pinned on top instead of being brought forward.
            if (DataCenter.Flag_StartFromAutoRun && GamingExperience.IsFseActive())
            {
                Log("Skip Activate() since AutoRun in FSE mode.");
                SetWindowState(WindowState.Minimized, "Init_needWindow()");
                if (Topmost)
                {
                    Topmost = false; Log(string.Format("Set Topmost = {0}", Topmost));
                }
            }
            else if (this.Dispatcher.CheckAccess())
            {
                // Setting Topmost on and then off raises the window above others without leaving
                // it always-on-top.
                Activate();
                Topmost = true;
                Topmost = false;
                bool bRst = this.Focus();
                Log(string.Format("---- Window Loaded : Focus()= {0}", bRst));
            }
            else
            {
                // Same activation steps, posted to the window's dispatcher when this code is not
                // on the UI thread.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    Activate();
                    Topmost = true;
                    Topmost = false;
                    bool bRst = this.Focus();
                    Log(string.Format("---- Window Loaded : Focus()= {0}", bRst));

                }), System.Windows.Threading.DispatcherPriority.Input);
            }

            // Repeats the FSE autorun test to choose between minimizing again and starting the
            // focus retry thread.
            if (DataCenter.Flag_StartFromAutoRun && GamingExperience.IsFseActive())
            {
                Log("Skip RunGetFocusRepeatedlyInThread() since AutoRun in FSE mode.");
                SetWindowState(WindowState.Minimized, "Init_needWindow()");
                if (Topmost)
                {
                    Topmost = false; Log(string.Format("Set Topmost = {0}", Topmost));
                }
            }
            else
            {
                Log(string.Format("RunGetFocusRepeatedlyInThread() since AutoRun={0} and FSE mode={1}", DataCenter.Flag_StartFromAutoRun, GamingExperience.IsFseActive()));
                // The retry count and pause are passed in; a call made while the thread is already
                // running only resets its counter.
                RunGetFocusRepeatedlyInThread(DEBOUNCE_TIME_WM_DEVICECHANGE, 30, "Init");   // let GetFocusRepeatedly() retry for 30 times, 1 sec for each time
            }

            CheckGameBarVersion();


            try
            {
                // The Game Bar update grid is offered only on the old UI and only when no GDPR or
                // AutoRun overlay is showing.
                if (!mIsSupportedNewUI &&
                    Grid_GDPR_1.Visibility == Visibility.Collapsed && Grid_GDPR_2.Visibility == Visibility.Collapsed &&
                    Grid_AutoRun.Visibility == Visibility.Collapsed)
                {
                    ShowGridUpdateGameBar();
                }
            }
            catch (Exception exp)
            {
                Log("Exception on ShowGridUpdateGameBar. " + exp.Message);
            }


            // On the new UI the OSD editor menu entry is removed.
            if (mIsSupportedNewUI)
            {
                HideOsdEditorButton("Window_Loaded");
            }

            try
            {
                // The FSE prompt needs all four other overlays collapsed, including the Game Bar
                // update grid just possibly shown above, so it never stacks on top of them.
                if (Grid_GDPR_1.Visibility == Visibility.Collapsed && Grid_GDPR_2.Visibility == Visibility.Collapsed &&
                    Grid_AutoRun.Visibility == Visibility.Collapsed && Grid_UpdateGameBar.Visibility == Visibility.Collapsed &&
                    CheckIfNeedToShowFsePrompt())
                {
                    ShowGridFsePrompt();
                }
            }
            catch (Exception exp)
            {
                Log("Exception on ShowGridFsePrompt. " + exp.Message);
            }
        }

        /// <summary>
        /// Starts or reuses the thread that runs GetFocusRepeatedly, with the retry counter and
        /// limit shared through syncLockObj. If the running flag is set, only the counter and limit
        /// are reset, which lets the running loop go on for another full maxOfRetries attempts.
        /// </summary>
        private void RunGetFocusRepeatedlyInThread(int pauseInterval, int maxOfRetries, string caller)
        {
            if (DataCenter.Flag_IsRunningGetFocusRepeatedly)
            {
                lock (syncLockObj)
                {
                    // Done under the lock because the focus loop reads and increments these fields
                    // from its own thread.
                    iRetryCounter_GetFocusRepeatedly = 0;               // Reset the retry counter
                    iMaxOfRetries_GetFocusRepeatedly = maxOfRetries;
                }
                Log("---- RunGetFocusRepeatedlyInThread : the thread is running, bypass this call from " + caller + " and reset the retry counter");
                return;
            }

            // Fresh start: counter and limit are set before any thread is created, so the new loop
            // sees the current limit.
            lock (syncLockObj)
            {
                iRetryCounter_GetFocusRepeatedly = 0;                       // Reset the retry counter
                iMaxOfRetries_GetFocusRepeatedly = maxOfRetries;
            }

            // The lambda captures pauseInterval and caller at creation, so a kept thread instance
            // keeps the values of the call that created it.
            if (GetFocusRepeatedly_Thread == null)
            {
                GetFocusRepeatedly_Thread = new Thread(() => GetFocusRepeatedly(pauseInterval, caller));
            }
            else if (GetFocusRepeatedly_Thread.ThreadState != ThreadState.Running)
            {
                Log(string.Format("---- GetFocusRepeatedly create new Thread instance since ThreadState={0}.", GetFocusRepeatedly_Thread.ThreadState), false);
                GetFocusRepeatedly_Thread = new Thread(() => GetFocusRepeatedly(pauseInterval, caller));
            }
            else
            {
                Log(string.Format("---- GetFocusRepeatedly ThreadState={0}.", GetFocusRepeatedly_Thread.ThreadState), false);
            }

            // A newly created instance is not alive and is started directly.
            if (GetFocusRepeatedly_Thread != null &&
                !GetFocusRepeatedly_Thread.IsAlive &&
                GetFocusRepeatedly_Thread.ThreadState != ThreadState.Running)
            {
                try
                {
                    GetFocusRepeatedly_Thread.Start();
                }
                catch (Exception exp)
                {
                    Log("---- GetFocusRepeatedly : Exception on start Thread. " + exp.Message);
                }
            }
            else
            {
                // Reached when the thread is alive: Interrupt wakes it if it is blocked in a sleep
                // or wait, and Start on an already started thread throws, which is caught and
                // logged.
                try
                {
                    GetFocusRepeatedly_Thread.Interrupt();
                }
                catch (Exception exp)
                {
                    Log("---- GetFocusRepeatedly : Exception on interrupt Thread. " + exp.Message);
                }

                try
                {
                    GetFocusRepeatedly_Thread.Start();
                    Log("---- GetFocusRepeatedly Thread Start() after Interrupt()", false);
                }
                catch (Exception exp)
                {
                    Log("---- GetFocusRepeatedly : Exception on restart Thread. " + exp.Message);
                }
            }
        }
        #endregion

        /// <summary>
        /// Collapses the OSD editor button and re-lays out the remaining menu buttons; safe to call
        /// from any thread because it re-posts itself to the dispatcher.
        /// </summary>
        private void HideOsdEditorButton(string caller)
        {
            if (!this.Dispatcher.CheckAccess())
            {
                // Re-enters this method on the UI thread with the same caller argument, then
                // returns so the body runs only once.
                this.Dispatcher.BeginInvoke(new Action<string>(HideOsdEditorButton), System.Windows.Threading.DispatcherPriority.Input, caller);
                return;
            }

            try
            {
                Log("Hide OsdEditor button from " + caller);
                btn_OsdEditor.Visibility = Visibility.Collapsed;
                // If the resource is missing, TryFindResource returns null and unboxing it to
                // Thickness throws, which the catch below logs before any list or margin changes
                // after this point.
                Thickness newMargin = (Thickness)this.TryFindResource("MainMenuItem_WithoutOsdEditor_GotFocus_Margin");
                // The alternate margin goes to four buttons; btn_UserScenario keeps its own
                // margin.
                btn_ControlMode.Margin = newMargin;
                btn_NewsAndUpdate.Margin = newMargin;
                btn_Connection.Margin = newMargin;
                btn_Settings.Margin = newMargin;

                // Replaces the menu button list with the five remaining buttons, in menu order, so
                // code walking mMenuButtonList no longer includes the OSD editor.
                mMenuButtonList = new List<MainMenuButton>
                {
                    btn_UserScenario,
                    btn_ControlMode,
                    btn_NewsAndUpdate,
                    btn_Connection,
                    btn_Settings
                };

                // Update this MainMenuItem_GotFocus_Margin for the thread : RunGetFocusRepeatedlyInThread()
                lock (syncLockObj)
                {
                    // Written under syncLockObj because the focus retry code reads this margin
                    // from its own thread.
                    mMainMenuItem_GotFocus_Margin = (Thickness)this.TryFindResource("MainMenuItem_WithoutOsdEditor_GotFocus_Margin");
                }
            }
            catch (Exception exp)
            {
                Log("Exception on hiding OsdEditor button. " + exp.Message);
            }
        }
    }
}
