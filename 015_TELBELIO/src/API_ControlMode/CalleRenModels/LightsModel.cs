/*
 * Edits the light animation of the current profile and sends it to the device as a preview. The
 * first animation of the profile is the one edited. Brightness, Speed and ActiveKeyframeCount
 * mirror its fields, and Setting holds the nine colors of the keyframe picked by the 1-based
 * SettingIndex. User edits to Setting or to those three properties are written back into the
 * profile and sent through a debounced ApplyToDevice. IsBackendChanges blocks that write-back for
 * a short window while the model loads values itself. Colors the device reports land in Preview,
 * and nothing writes them back.
 */
using TELBELIO.CalleRen.Core.Architecture.Basic;
using TELBELIO.CalleRen.Core.Architecture.Logs;
using TELBELIO.CalleRen.Core.Models;
using TELBELIO.CalleRen.Core.Models.ProfileModels;
using TELBELIO.CalleRen.Core.Services;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace API_ControlMode.CalleRenModels
{
    public class LightsModel : BaseModel
    {
        private const int UPDATE_RGB_FREQUENCY = 50;

        private ColorFrame setting = new ColorFrame();

        private ColorFrame preview = new ColorFrame();

        private bool isPlaying = true;

        /// <summary>
        /// Starts true with no timer armed, so UI edits are ignored until some setter of
        /// IsBackendChanges runs, as SyncModel does.
        /// </summary>
        private bool isBackendChanges = true;

        private int settingIndex = 0;

        private int brightness = 0;

        private int speed = 0;

        private int frameCnt = 0;

        private bool isCustomAnimation = false;

        public readonly LightPresetServices presetServices = new LightPresetServices();

        /// <summary>
        /// Handles returned by JsStyleTimeout.Set are kept so the next call can clear the pending
        /// callback; -1 stands before the first schedule.
        /// </summary>
        private int setIsBackendChangesTimerHandle = -1;

        private int timerHandle = -1;

        public DeviceProxyService Proxy => AppServices.Instance.DeviceProxyService;

        public ProfileInfo Profile => AppServices.Instance.CurrentProfile!;

        public LightProfile Light => Profile!.Light;
                
        public AnimationInfo Animation => Profile.Light.Animations.ElementAt(0);

        /// <summary>
        /// SettingIndex is 1-based: index 1 reads keyframe 0. An index of 0, or one above the
        /// keyframe count, makes ElementAt throw.
        /// </summary>
        public KeyframeProfile CurrentFrame => Animation.Keyframes.ElementAt(SettingIndex - 1);

        public int SettingIndex
        {
            get { return settingIndex; }
            // Each new index copies that keyframe's colors into Setting. Callers set
            // IsBackendChanges first so the copy is not written back as a user edit.
            set
            {
                SetProperty(ref settingIndex, value);
                SyncFrame(source: CurrentFrame, target: Setting);
            }
        }

        public bool IsPlaying
        {
            get { return isPlaying; }
            set
            {
                SetProperty(ref isPlaying, value);
                RaisePropertyChanged(nameof(PlayBtnText));
            }
        }

        public string PlayBtnText => IsPlaying ? "Playing..." : "Paused";

        public ColorFrame Setting
        {
            get { return setting; }
            set { SetProperty(ref setting, value); }
        }

        public ColorFrame Preview
        {
            get { return preview; }
            set { SetProperty(ref preview, value); }
        }

        public int Speed
        {
            get { return speed; }
            set
            {
                SetProperty(ref speed, value);
            }
        }

        public int Brightness
        {
            get { return brightness; }
            set
            {
                SetProperty(ref brightness, value);
            }
        }

        public int ActiveKeyframeCount
        {
            get { return frameCnt; }
            set
            {
                SetProperty(ref frameCnt, value);
                if (value <= 0)
                {
                    Logger.Warn($"[LightsViewModel Setter]ActiveKeyframeCount <= 0 ({value}), StackTrace: {new System.Diagnostics.StackTrace(1, true)}");
                }
            }
        }

        /// <summary>
        /// use to distinguish to the events is trigger by UI interaction or model changes
        /// </summary>
        public bool IsBackendChanges
        {
            get { return isBackendChanges; }
            // Setting the flag true clears any pending timer and starts one that sets it back to
            // false after the 500 delay. Each backend update therefore reopens the window instead
            // of stacking timers. Unlike the other setters it raises no change notification, so
            // the handlers below never react to the flag itself.
            set
            {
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
            get { return isCustomAnimation; }
            set { SetProperty(ref isCustomAnimation, value); }
        }

        public LightsModel()
        {
            Proxy.OnRgbUpdated += Proxy_OnRgbUpdated;
            Proxy.OnProfileLoaded += Proxy_OnProfileLoaded;

            // Setting is watched for user edits. Preview gets no handler, so colors reported by
            // the device never loop back to it.
            Setting.PropertyChanged += Setting_PropertyChanged;
            PropertyChanged += LightsModel_PropertyChanged;
        }

        private void Proxy_OnProfileLoaded()
        {
            SyncModel();
        }

        private void Proxy_OnRgbUpdated(KeyframeProfile frame)
        {
            SyncFrame(source: frame, target: Preview);
        }

        /// <summary>
        /// A user edit of any color copies all nine into the current keyframe and schedules a
        /// device preview.
        /// </summary>
        private void Setting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsBackendChanges)
                return;

            SyncKeyframesToProfileModel();
            ApplyToDevice();
        }

        private void LightsModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (IsBackendChanges)
                return;
            var propertyName = e.PropertyName;
            // Any one of the three writes all three into the animation, keeping the profile in
            // step with the view before the preview.
            if (propertyName == nameof(Brightness) || propertyName == nameof(Speed) || propertyName == nameof(ActiveKeyframeCount))
            {
                Animation.Brightness = Brightness;
                Animation.Speed = Speed;
                Animation.ActiveKeyframeCount = ActiveKeyframeCount;
                ApplyToDevice();
            }
        }

        /// <summary>
        /// Loads the view from the profile. The animation counts as custom when the active index is
        /// 0. The backend flag is raised before the assignments so none of them is written back,
        /// and SettingIndex = 1 also loads the first keyframe into Setting.
        /// </summary>
        public void SyncModel()
        {
            if (Profile == null) { Logger.Warn("Profile is null, skip"); return; }
            IsCustomAniamtion = Profile.Light.ActiveAnimationIndex == 0;
            IsBackendChanges = true;
            Brightness = Animation.Brightness;
            Speed = Animation.Speed;
            ActiveKeyframeCount = Animation.ActiveKeyframeCount;
            SettingIndex = 1;
        }
        
        /// <summary>
        /// Copies the first nine RGB entries into Rgb0 to Rgb8; a source with fewer than nine
        /// entries makes ElementAt throw.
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

        /// <summary>
        /// Clamps the selected keyframe into the active range before telling the device. With
        /// SettingIndex 4 and ActiveKeyframeCount 3, the index becomes 3 under the backend flag, so
        /// keyframe 3 is loaded into Setting without being written back. The play state and the
        /// index then go to the device.
        /// </summary>
        private void SyncFrameState()
        {
            if (SettingIndex > ActiveKeyframeCount)
            {
                IsBackendChanges = true;
                SettingIndex = ActiveKeyframeCount;
            }


            Proxy.SetLightState(IsPlaying, SettingIndex);
        }

        private void SyncKeyframesToProfileModel()
        {
            // Works on a copy and assigns a new list back, replacing only the first nine entries,
            // so the profile's list must hold at least nine.
            var keyframes = CurrentFrame.RGBs.ToList();
            keyframes[0] = KeyframeRGB.FromColor(Setting.Rgb0);
            keyframes[1] = KeyframeRGB.FromColor(Setting.Rgb1);
            keyframes[2] = KeyframeRGB.FromColor(Setting.Rgb2);
            keyframes[3] = KeyframeRGB.FromColor(Setting.Rgb3);
            keyframes[4] = KeyframeRGB.FromColor(Setting.Rgb4);
            keyframes[5] = KeyframeRGB.FromColor(Setting.Rgb5);
            keyframes[6] = KeyframeRGB.FromColor(Setting.Rgb6);
            keyframes[7] = KeyframeRGB.FromColor(Setting.Rgb7);
            keyframes[8] = KeyframeRGB.FromColor(Setting.Rgb8);
            CurrentFrame.RGBs = keyframes;
        }

        #region command

        private void SetKeyframeIndex(object keyframeIndex)
        {
            IsBackendChanges = true;
            SettingIndex = Convert.ToInt32(keyframeIndex);
            SyncFrameState();
            Logger.Info($"Index: {keyframeIndex}");
        }

        private void AddFrame()
        {
            ActiveKeyframeCount++;
            SyncFrameState();
            Logger.Info();
        }

        private void RemoveFrame()
        {
            // At least one keyframe is kept; the setter only logs a warning when the count drops
            // to zero or below.
            if (ActiveKeyframeCount <= 1)
                return;
            ActiveKeyframeCount--;
            SyncFrameState();
            Logger.Info();
        }

        private void Play()
        {
            IsPlaying = !IsPlaying;
            SyncFrameState();
            Logger.Info();
        }

        private void ClearRGB()
        {
            // Zeroes every color of every keyframe in place, not only the active ones.
            foreach (var keyframe in Animation.Keyframes)
            {
                foreach (var keyframeRGB in keyframe.RGBs)
                {
                    keyframeRGB.R = 0;
                    keyframeRGB.G = 0;
                    keyframeRGB.B = 0;
                }
            }
        }
        
        public void LightsOff()
        {
            // Brightness and Speed are written back here only if IsBackendChanges is false at this
            // moment. The animation is then reset to one keyframe under index 0 with all colors
            // zeroed, and SyncModel reloads the view before the preview is sent.
            Brightness = 100;
            Speed = 15;
            Light.ActiveAnimationIndex = 0;
            Animation.ActiveKeyframeCount = 1;
            ClearRGB();
            SyncModel();
            ApplyToDevice();
            Logger.Info();
        }
        #endregion

        /// <summary>
        /// Debounces previews: each call clears the pending one and schedules PreviewProfile after
        /// the 300 delay, so a burst of edits sends a single preview.
        /// </summary>
        public void ApplyToDevice()
        {
            JsStyleTimeout.Clear(timerHandle);
            timerHandle = JsStyleTimeout.Set(() =>
            {
                Proxy.PreviewProfile();
            }, 300);
        }
    

        public void Dispose()
        {
            Proxy.OnProfileLoaded -= Proxy_OnProfileLoaded;
        }
    }
}
