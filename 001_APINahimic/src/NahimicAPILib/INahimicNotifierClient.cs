using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System;

namespace NahimicAPILib
{
    /// <summary>
    /// General notifier interface that clients of Nahimic COM API should register with to receive notifications for
    /// events such as profile changed, global FX state changed etc.
    /// </summary>
    [ComImport]
    [Guid("411E8B80-F37B-4D72-B316-3782A8B4251E")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface INahimicNotifierClient
    {
        /// <summary>
        /// Triggered when a new profile is set. Client can query for the current profile details with the general API in
        /// this case
        /// </summary>
        /// <param name="sName">Name of the newly activated profile</param>
        void OnProfileChanged([In, MarshalAs(UnmanagedType.BStr)] string sName);

        /// <summary>
        /// Triggered when the OS Global FX state is changed. Client can query for the current state with the general
        /// API in this case.
        /// </summary>
        /// <param name="bFxState">true if OS global FX is active and vice-versa</param>
        void OnGlobalFxChanged([In] bool bFxState);
    }
}
