/*
 * Binds the light-animation editor to the first animation of the current profile and keeps the
 * profile model, the editable Setting frame and the device in step. Profile data reaches the view
 * through SyncModel and SyncFrame. User edits flow back through property-change handlers into
 * SyncKeyframesToProfileModel and a delayed ApplyToDevice preview. IsBackendChanges, held true for
 * 500 ms after each set, makes those handlers skip while the view model writes its own properties,
 * so a refresh is not echoed back. Colours reported by the device go only to Preview, and ROM
 * writes happen on OnRequestToSave or SyncBrightnessValueToROM.
 */
using TELBELIO.CalleRen.Core.Models;
using TELBELIO.CalleRen.Core.Services;
using System;
using System.Linq;
using System.Timers;
using System.Windows.Input;
using TELBELIO.CalleRen.Core.Models.ProfileModels;
using TELBELIO.CalleRen.Demo.Models;
using TELBELIO.CalleRen.Core.Architecture.Logs;
using System.ComponentModel;
using TELBELIO.CalleRen.Core.Architecture.Basic;
using LightBrightnessControl;

namespace TELBELIO.CalleRen.Demo.ViewModels
{
    public class LightsViewModel : BaseModel, IDisposable
    {
        private const int UPDATE_RGB_FREQUENCY = 50; // Refresh rate from 50 ms
        private Timer _rgbUpdateTimer;
        /// <summary>
        /// Editable colours of the keyframe selected by SettingIndex; its PropertyChanged is wired
        /// to Setting_PropertyChanged, which writes edits back to the profile.
        /// </summary>
        private ColorFrame setting = new ColorFrame();
        /// <summary>
        /// Receives colours pushed by the device through OnRgbUpdated; no handler is attached to it
        /// here, so changes to it are display-only.
        /// </summary>
        private ColorFrame preview = new ColorFrame();
        private int settingIndex;
        private int brightness;
        private int speed;
        private int frameCnt;
        private bool isPlaying = true;
        private bool isCustomAnimation;

        public int SettingIndex
        {
            get => settingIndex;
            // SettingIndex is 1-based; setting it reloads Setting from that keyframe, and
            // Setting's change events fire. Callers that must not send this back set
            // IsBackendChanges first, as SyncModel and SetKeyframeIndex do. A value below 1 makes
            // CurrentFrame throw.
            set
            {
                SetProperty(ref settingIndex, value);
                SyncFrame(CurrentFrame, Setting);
            }
        }

        private bool isBackendChanges = true;
        private readonly LightPresetServices presetServices = new LightPresetServices();
        /// <summary>
        /// Handles returned by JsStyleTimeout.Set, with -1 meaning nothing scheduled yet; each is
        /// kept so the next call can clear the pending one.
        /// </summary>
        private int setIsBackendChangesTimerHandle = -1;
        private int timerHandle = -1;

        //CMD
        public ICommand SetAsDefaultCommand { get; }
        public ICommand PresetSteadyOp1Command { get; }
        public ICommand PresetSteadyOp2Command { get; }
        public ICommand PresetBreathOp1Command { get; }
        public ICommand PresetBreathOp2Command { get; }
        public ICommand PresetColorCycleOp1Command { get; }
        public ICommand PresetColorCycleOp2Command { get; }
        public ICommand PresetWaveOp1Command { get; }
        public ICommand PresetWaveOp2Command { get; }
        public ICommand PresetWaveCCWOp1Command { get; }
        public ICommand PresetWaveCCWOp2Command { get; }
        public ICommand UndoCommand { get; }
        private DeviceProxyService Proxy => AppServices.Instance.DeviceProxyService;
        private ProfileInfo Profile => AppServices.Instance.CurrentProfile;
        private LightProfile Light => Profile.Light;
        /// <summary>
        /// The editor always works on the first animation in the list, whatever
        /// ActiveAnimationIndex says.
        /// </summary>
        private AnimationInfo Animation => Profile.Light.Animations.ElementAt(0);

        /// <summary>
        /// Index 1 reads ElementAt(0).
        /// </summary>
        public KeyframeProfile CurrentFrame => Animation.Keyframes.ElementAt(SettingIndex - 1);

        public bool IsPlaying 
        {
            get => isPlaying;
            set
            {
                SetProperty(ref isPlaying, value);
                RaisePropertyChanged(nameof(PlayBtnText));
            }        
        }

        public string PlayBtnText =>  IsPlaying ? "Playing..." : "Paused";
            

        public ColorFrame Setting
        {
            get => setting;
            set { SetProperty(ref setting, value); }
        }

        public ColorFrame Preview
        {
            get => preview;
            set { SetProperty(ref preview, value); }
        }

        public int Speed
        {
            get => speed;
            set { SetProperty(ref speed, value); }
        }

        public int Brightness
        {
            get => brightness;
            set { SetProperty(ref brightness, value); }
        }

        /// <summary>
        /// Changing the count re-queries the add, remove and index-selection commands. Those
        /// commands must already exist, so the constructor creates them before SyncModel first sets
        /// this property.
        /// </summary>
        public int ActiveKeyframeCount
        {
            get => frameCnt;
            set
            {
                SetProperty(ref frameCnt, value);

                (AddFrameCommand as RelayCommand).NotifyCanExecuteChanged();
                (RemoveFrameCommand as RelayCommand).NotifyCanExecuteChanged();
                (SetKeyframeIndexCommand as RelayCommand).NotifyCanExecuteChanged();
            }
        }

        //CMD
        public ICommand PlayCommand { get; }
        public ICommand AddFrameCommand { get; }
        public ICommand RemoveFrameCommand { get; }
        public ICommand SetKeyframeIndexCommand { get; }


        /// <summary>
        /// When the value is changed by backend and system informs UI about it.
        /// Then the UI won't send back request of data syncing
        /// </summary>
        public bool IsBackendChanges
        { 
            get => isBackendChanges;
            // Setting true clears any pending reset and schedules a new one 500 ms later, so a
            // burst of backend writes keeps suppression alive until 500 ms after the last one. No
            // change event is raised for this property.
            set {

                isBackendChanges = value;

                if (IsBackendChanges)
                {
                    JsStyleTimeout.Clear(setIsBackendChangesTimerHandle);
                    setIsBackendChangesTimerHandle = JsStyleTimeout.Set(() =>
                    {
                        IsBackendChanges = false;
                    }, 500);
                }
            }
        }

        public bool IsCustomAniamtion
        {
            get => isCustomAnimation;
            set
            {
                SetProperty(ref isCustomAnimation, value);
            }
        }

        public LightsViewModel()
        {
            // The parameter goes through Convert.ToInt32, so XAML string parameters such as "3"
            // work; with three active keyframes, indices above 3 are disabled.
            SetKeyframeIndexCommand = new RelayCommand(
                SetKeyframeIndex,
                sourceIndex => Convert.ToInt32(sourceIndex) <= ActiveKeyframeCount);

            PlayCommand = new RelayCommand(Play);
            // Adding stops at AnimationInfo.MAX_KEYFRAME_COUNT and removing stops at one active
            // frame, so the commands keep the count within that range.
            AddFrameCommand = new RelayCommand(AddFrame, () => ActiveKeyframeCount < AnimationInfo.MAX_KEYFRAME_COUNT);
            RemoveFrameCommand = new RelayCommand(RemoveFrame, () => ActiveKeyframeCount > 1);
            SetAsDefaultCommand = new RelayCommand(LightsOff);

            AppServices.Instance.OnRequestToSave += Instance_OnRequestToSave;

            Proxy.OnRgbUpdated += Proxy_OnRgbUpdated;
            Proxy.OnProfileLoaded += Proxy_OnProfileLoaded;


            // Both change handlers are attached before SyncModel runs; SyncModel sets
            // IsBackendChanges before its writes, so the initial load is not sent to the device.
            this.PropertyChanged += LightsViewModel_PropertyChanged;
            Setting.PropertyChanged += Setting_PropertyChanged;

            SyncModel();


            // Each preset rewrites Light through LightPresetServices and reloads the view with
            // SyncModel under IsBackendChanges, so there is no echo. It then schedules one device
            // preview explicitly.
            PresetSteadyOp1Command = new RelayCommand(() =>
            {
                presetServices.SetAsSteadyOp1(Light);
                SyncModel();
                ApplyToDevice();

                Logger.Info("SetAsSteadyOp1");
            });

            PresetSteadyOp2Command = new RelayCommand(() =>
            {
                presetServices.SetAsSteadyOp2(Light);
                SyncModel();
                ApplyToDevice();

                Logger.Info("SetAsSteadyOp2");
            });

            PresetBreathOp1Command = new RelayCommand(() =>
            {
                presetServices.SetAsBreathOp1(Light);
                SyncModel();
                ApplyToDevice();

                Logger.Info("SetAsBreathOp1");
            });

            PresetBreathOp2Command = new RelayCommand(() =>
            {
                presetServices.SetAsBreathOp2(Light);
                SyncModel();
                ApplyToDevice();

                Logger.Info("SetAsBreathOp2");
            });

            PresetColorCycleOp1Command = new RelayCommand(() =>
            {
                presetServices.SetAsColorCycleOp1(Light);
                SyncModel();
                ApplyToDevice();

                Logger.Info("SetAsColorCycleOp1");
            });

            PresetColorCycleOp2Command = new RelayCommand(() =>
            {
                presetServices.SetAsColorCycleOp2(Light);
                SyncModel();
                ApplyToDevice();

                Logger.Info("SetAsColorCycleOp2");
            });

            PresetWaveOp1Command = new RelayCommand(() =>
            {
                presetServices.SetAsWaveOp1(Light);
                SyncModel();
                ApplyToDevice();

                Logger.Info("SetAsWaveOp1");
            });

            PresetWaveOp2Command = new RelayCommand(() =>
            {
                presetServices.SetAsWaveOp2(Light);
                SyncModel();
                ApplyToDevice();

                Logger.Info("SetAsWaveOp2");
            });

            PresetWaveCCWOp1Command = new RelayCommand(() =>
            {
                presetServices.SetAsWaveCCWOp1(Light);
                SyncModel();
                ApplyToDevice();

                Logger.Info("SetAsWaveCCWOp1");
            });

            PresetWaveCCWOp2Command = new RelayCommand(() =>
            {
                presetServices.SetAsWaveCCWOp2(Light);
                SyncModel();
                ApplyToDevice();

                Logger.Info("SetAsWaveCCWOp2");
            });

            // No SyncModel call here; the view is refreshed only when Proxy_OnProfileLoaded fires.
            UndoCommand = new RelayCommand(() =>
            {
                Proxy.RestoreFromROM();
                AppServices.Instance.LoadProfile();

                Logger.Info("Undo");
            });

        }

        private void Proxy_OnProfileLoaded()
        {
            Executor.Invoke(() =>
            {
                SyncModel(); //Load profile means all data waas reloaed, so need to sync
            });
        }

        /// <summary>
        /// Device-reported frames are copied into Preview only; Setting and the profile are
        /// untouched, so no write-back loop starts.
        /// </summary>
        private void Proxy_OnRgbUpdated(KeyframeProfile frame)
        {
            Executor.Invoke(() =>
            {
                SyncFrame(frame, Preview);
            });
        }

        /// <summary>
        /// Any colour edit in Setting copies all nine colours of the current keyframe into the
        /// profile and schedules a preview, unless IsBackendChanges is set.
        /// </summary>
        private void Setting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsBackendChanges)
            {// some one change in backend, skip the device syncing to avoid devie send back it value
                return;
            }
            
            SyncKeyframesToProfileModel();
            ApplyToDevice();
        }

        private void LightsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            if (IsBackendChanges)
            {// some one change in backend, skip the device syncing to avoid devie send back it value
                return;
            }

            // The three values are copied together, so a change to any one also rewrites the other
            // two in Animation from the current view values.
            switch (e.PropertyName)
            {
                case nameof(Brightness):
                case nameof(Speed):
                case nameof(ActiveKeyframeCount):
                    Animation.Brightness = Brightness;
                    Animation.Speed = Speed;
                    Animation.ActiveKeyframeCount = ActiveKeyframeCount;

                    ApplyToDevice();
                    break;
            }

            
        }

        private void RgbUpdateTimerElapsed(object sender, ElapsedEventArgs e)
        {
        }

        /// <summary>
        /// Using profile data to sync to UI
        /// </summary>
        private void SyncModel()
        {
            if (Profile == null)
            {
                Logger.Warn("Profile is null, skip");
                return;
            }

            // True only when animation slot 0 is the active one.
            IsCustomAniamtion = Profile.Light.ActiveAnimationIndex == 0;
            // Must come before the writes below, so that the change handlers return early for them
            // instead of pushing the same values back to the profile and device.
            IsBackendChanges = true;
            Brightness = Animation.Brightness;
            Speed = Animation.Speed;
            ActiveKeyframeCount = Animation.ActiveKeyframeCount;
            // Resets the selection to the first keyframe, which also loads its colours into
            // Setting through the SettingIndex setter.
            SettingIndex = 1;
        }

        /// <summary>
        /// Each keyframe needs at least nine RGB entries; ElementAt throws if there are fewer.
        /// </summary>
        private void SyncFrame(KeyframeProfile source, ColorFrame target)
        {
            target.Rgb0 = source.RGBs.ElementAt(0).ToColor();
            target.Rgb1 = source.RGBs.ElementAt(1).ToColor();
            target.Rgb2 = source.RGBs.ElementAt(2).ToColor();
            target.Rgb3 = source.RGBs.ElementAt(3).ToColor();
            target.Rgb4 = source.RGBs.ElementAt(4).ToColor();
            target.Rgb5 = source.RGBs.ElementAt(5).ToColor();
            target.Rgb6 = source.RGBs.ElementAt(6).ToColor();
            target.Rgb7 = source.RGBs.ElementAt(7).ToColor();
            target.Rgb8 = source.RGBs.ElementAt(8).ToColor();
        }

        private void SyncFrameState()
        {
            // Clamp after a removal: with three frames and index 3, RemoveFrame drops the count to
            // 2 and the index becomes 2. This runs under IsBackendChanges, so reloading Setting is
            // not written back.
            if(SettingIndex > ActiveKeyframeCount)
            {// avoid out of range
                IsBackendChanges = true;
                SettingIndex = ActiveKeyframeCount;
            }

            // The device gets the play state and the selected 1-based keyframe index.
            Proxy.SetLightState(IsPlaying, SettingIndex);

        }

        private void Instance_OnRequestToSave()
        {
            MainWindow.WriteLog("Instance_OnRequestToSave next to execute SyncToROM");

            Proxy.SyncToROM();
        }

        /// <summary>
        /// This fuction is called by sync user value -> profile model
        /// </summary>
        private void SyncKeyframesToProfileModel()
        {
            // Copies the list, replaces all nine entries from Setting, then assigns the whole new
            // list back instead of editing the stored items.
            var frame = CurrentFrame.RGBs.ToList();

            frame[0] = KeyframeRGB.FromColor(Setting.Rgb0);
            frame[1] = KeyframeRGB.FromColor(Setting.Rgb1);
            frame[2] = KeyframeRGB.FromColor(Setting.Rgb2);
            frame[3] = KeyframeRGB.FromColor(Setting.Rgb3);
            frame[4] = KeyframeRGB.FromColor(Setting.Rgb4);
            frame[5] = KeyframeRGB.FromColor(Setting.Rgb5);
            frame[6] = KeyframeRGB.FromColor(Setting.Rgb6);
            frame[7] = KeyframeRGB.FromColor(Setting.Rgb7);
            frame[8] = KeyframeRGB.FromColor(Setting.Rgb8);

            CurrentFrame.RGBs = frame;  //Sync user value to model
        }

        private void SetKeyframeIndex(object keyframeIndex)
        {
            // Set before changing SettingIndex, so loading the chosen keyframe into Setting counts
            // as a backend change and is neither saved nor previewed.
            IsBackendChanges = true;

            SettingIndex = Convert.ToInt32(keyframeIndex);

            SyncFrameState();

            Logger.Info($"Index: {keyframeIndex}");
        }

        private void AddFrame()
        {
            // Unless suppressed, the count change reaches LightsViewModel_PropertyChanged, which
            // stores it in Animation and schedules a preview; SyncFrameState then sends play state
            // and index.
            ActiveKeyframeCount++;
            SyncFrameState();
            Logger.Info();
        }

        private void RemoveFrame()
        {
            ActiveKeyframeCount--;
            SyncFrameState();
            Logger.Info();
        }

        private void Play()
        {

            // PlayBtnText is re-raised by the IsPlaying setter.
            IsPlaying = !IsPlaying;
            SyncFrameState();

            Logger.Info();
            
        }

        /// <summary>
        /// Zeroes every colour of every keyframe in the first animation, including inactive
        /// keyframes.
        /// </summary>
        private void ClearRGB()
        {
            foreach(var keyframe in Animation.Keyframes)
            {
                foreach(var rgb in keyframe.RGBs)
                {
                    rgb.R = 0;
                    rgb.G = 0;
                    rgb.B = 0;
                }
            }
        }

        private void LightsOff()
        {
            // These values reach Animation only through LightsViewModel_PropertyChanged, which
            // skips while IsBackendChanges is true; SyncModel below then reloads the view from
            // Animation.
            Brightness = 100;
            Speed = 15;
            Light.ActiveAnimationIndex = 0;
            Animation.ActiveKeyframeCount = 1;
            ClearRGB();
            SyncModel();
            ApplyToDevice();

            Logger.Info();
        }
        /// <summary>
        /// Each call clears the pending handle and schedules PreviewProfile 300 ms later, so a
        /// burst of edits such as a slider drag produces one preview after the last change.
        /// </summary>
        private void ApplyToDevice()
        {
            JsStyleTimeout.Clear(timerHandle);
            timerHandle = JsStyleTimeout.Set(() =>
            {
                MainWindow.WriteLog("ApplyToDevice next to execute PreviewProfile");
                Proxy.PreviewProfile();
            }, 300);
        }
        public void Dispose()
        {
            Proxy.OnProfileLoaded -= Proxy_OnProfileLoaded;
            _rgbUpdateTimer?.Stop();
            AppServices.Instance.OnRequestToSave -= Instance_OnRequestToSave;
        }

        /// <summary>
        /// Calls Proxy.SyncToROM immediately, the same call Instance_OnRequestToSave makes.
        /// </summary>
        internal void SyncBrightnessValueToROM()
        {
            MainWindow.WriteLog("SyncBrightnessValueToROM next to execute SyncToROM");
            Proxy.SyncToROM();
        }
    }
}

namespace TELBELIO.CalleRen.Demo.Models
{
    /// <summary>
    /// Nine colour slots matching a keyframe's nine RGB entries; SyncFrame and
    /// SyncKeyframesToProfileModel map Rgb0 to Rgb8 onto indices 0 to 8 in order.
    /// </summary>
    public class ColorFrame : BaseModel
    {
        System.Windows.Media.Color rgb0;
        System.Windows.Media.Color rgb1;
        System.Windows.Media.Color rgb2;
        System.Windows.Media.Color rgb3;
        System.Windows.Media.Color rgb4;
        System.Windows.Media.Color rgb5;
        System.Windows.Media.Color rgb6;
        System.Windows.Media.Color rgb7;
        System.Windows.Media.Color rgb8;

        public System.Windows.Media.Color Rgb0 { get => rgb0; set => SetProperty(ref rgb0, value); }
        public System.Windows.Media.Color Rgb1 { get => rgb1; set => SetProperty(ref rgb1, value); }
        public System.Windows.Media.Color Rgb2 { get => rgb2; set => SetProperty(ref rgb2, value); }
        public System.Windows.Media.Color Rgb3 { get => rgb3; set => SetProperty(ref rgb3, value); }
        public System.Windows.Media.Color Rgb4 { get => rgb4; set => SetProperty(ref rgb4, value); }
        public System.Windows.Media.Color Rgb5 { get => rgb5; set => SetProperty(ref rgb5, value); }
        public System.Windows.Media.Color Rgb6 { get => rgb6; set => SetProperty(ref rgb6, value); }
        public System.Windows.Media.Color Rgb7 { get => rgb7; set => SetProperty(ref rgb7, value); }
        public System.Windows.Media.Color Rgb8 { get => rgb8; set => SetProperty(ref rgb8, value); }
    }
}
