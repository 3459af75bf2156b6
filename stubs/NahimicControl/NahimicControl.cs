// Stand-in for the Nahimic SDK's COM control (NahimicAPILib.NahimicControl); the audio service is not here.
using System;

namespace NahimicAPILib
{
    public partial interface NahimicControl
    {
        void GetAllProfiles(out Array profileNames, out int count);

        void GetCurrentProfile(out string profileName);

        void SetCurrentProfile(string profileName);

        void GetGlobalFx(out bool fxState);

        void SetGlobalFx(bool fxState);

        void RegisterNotifierClient(ref INahimicNotifierClient client);

        void UnregisterNotifierClient(ref INahimicNotifierClient client);
    }
}
