/*
 * Wraps the Nahimic COM control, created from its CLSID, and caches its profile names, the current
 * profile index and the global effects state. The constructor does all the setup. Any failure is
 * swallowed and leaves InitNahimic false, so callers check it first. The object also registers
 * itself as the COM notifier client, so profile and effects changes arrive through
 * OnProfileChanged and OnGlobalFxChanged and are raised again as the OnProfileChagne and
 * OnFxChagne events.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Dragon_Center.Controls.TuneMgr.SetFunction
{
    public class Nahimic3 : NahimicAPILib.INahimicNotifierClient
    {
        NahimicAPILib.NahimicControl _controller = null;
        string sProfileName;
        int currentPorfileIndex;
        bool currentFxStatus;
        bool initNahimic;
        public int CurrentPorfileIndex { get => currentPorfileIndex; set => currentPorfileIndex = value; }
        public bool CurrentFxStatus { get => currentFxStatus; set => currentFxStatus = value; }

        public event ProfileChagne OnProfileChagne;
        public delegate void ProfileChagne(int sender);
        public event FxChagne OnFxChagne;
        public delegate void FxChagne(Boolean sender);

        public bool InitNahimic { get => initNahimic; set => initNahimic = value; }
        public Nahimic3()
        {
            init();

        }
        List<string> profileNames_EN = new List<string>();

        /// <summary>
        /// The profile list and the current name must both be loaded before IndexOf maps that name
        /// to an index, which is -1 when the name isn't in the list. InitNahimic becomes true only
        /// when exactly five profiles came back.
        /// </summary>
        private void init()
        {
            try
            {
                Type NahimicControlType = Type.GetTypeFromCLSID(new Guid("683E7dCE-B813-4A2C-9EB8-DE0BC9442E25"));

                _controller = (NahimicAPILib.NahimicControl)Activator.CreateInstance(NahimicControlType);
                GetAllNahimicProfiles();
                GetCurrentProfile();
                currentPorfileIndex = profileNames_EN.IndexOf(sProfileName);
                NahimicAPILib.NahimicControl controller = _controller;
                NahimicAPILib.INahimicNotifierClient client = this;
                controller.RegisterNotifierClient(ref client);
                if (profileNames_EN.Count() == 5)
                {
                    initNahimic = true;
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// If GetAllProfiles throws, count stays 0 and the list keeps its earlier contents; an
        /// entry that isn't a string is added as null.
        /// </summary>
        void GetAllNahimicProfiles()
        {
            Array values = Array.CreateInstance(typeof(int), 0);
            int count = 0;
            try
            {
                _controller.GetAllProfiles(out values, out count);
                profileNames_EN = new List<string>();

            }
            catch
            {

            }
            for (int j = 0; j < count; j++)
            {
                profileNames_EN.Add(values.GetValue(j) as string);
            }
        }
        /// <summary>
        /// Looks in the 64-bit view of HKLM for any package key whose name contains "Nahimic"; a
        /// registry error returns false.
        /// </summary>
        public static bool SoftwareExist()
        {
            try
            {
                Microsoft.Win32.RegistryKey key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64).OpenSubKey(@"SOFTWARE\Classes\Local Settings\Software\Microsoft\Windows\CurrentVersion\AppModel\PackageRepository\Packages");
                if (key != null)
                    foreach (string sub_key in key.GetSubKeyNames())
                    {
                        if (sub_key.Contains("Nahimic"))
                        {
                            return true;
                        }
                    }
            }
            catch
            {

            }
            return false;
        }
        public void closeNahimic()
        {
            try
            {
                NahimicAPILib.NahimicControl controller = _controller;
                NahimicAPILib.INahimicNotifierClient client = this;
                controller.UnregisterNotifierClient(ref client);
            }
            catch
            {

            }
        }
        /// <summary>
        /// profileIndex indexes the list built at init, so 2 selects the third name; an index
        /// outside 0 to Count-1 throws inside the try and is ignored.
        /// </summary>
        public void SetProfile(int profileIndex)
        {
            try
            {
                _controller.SetCurrentProfile(profileNames_EN[profileIndex]);
            }
            catch
            {

            }
        }
        public void SetFxStatus(Boolean Status)
        {
            try
            {
                _controller.SetGlobalFx(Status);
            }
            catch
            {

            }
        }

        /// <summary>
        /// The nested try keeps the profile name when reading the effects state fails;
        /// currentFxStatus then keeps its earlier value.
        /// </summary>
        void GetCurrentProfile()
        {
            try
            {
                _controller.GetCurrentProfile(out sProfileName);

                Boolean Status = false;
                try
                {
                    _controller.GetGlobalFx(out Status);

                    currentFxStatus = Status;
                }
                catch
                {
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// COM callback: turns the name back into a list index (-1 if unknown) before raising
        /// OnProfileChagne.
        /// </summary>
        public void OnProfileChanged(string sName)
        {
            currentPorfileIndex = profileNames_EN.IndexOf(sName);
            OnProfileChagne(currentPorfileIndex);

        }

        /// <summary>
        /// COM callback: passes the new global effects state straight to OnFxChagne.
        /// </summary>
        public void OnGlobalFxChanged(bool bState)
        {
            OnFxChagne(bState);
        }

    }
}
