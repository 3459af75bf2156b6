using System;
using System.Runtime.InteropServices;

namespace MibeTo
{
    // Windows Radio Management API (RadioMgr.h), declared for COM interop: methods in vtable order,
    // HRESULTs returned as int (0 = S_OK).

    public enum DEVICE_RADIO_STATE
    {
        DRS_RADIO_ON = 0,
        DRS_SW_RADIO_OFF = 1,
        DRS_HW_RADIO_OFF = 2,
        DRS_SW_HW_RADIO_OFF = 3,
        DRS_HW_RADIO_ON_UNCONTROLLED = 4,
        DRS_RADIO_INVALID = 5,
        DRS_HW_RADIO_OFF_UNCONTROLLED = 6,
        DRS_RADIO_MAX = DRS_HW_RADIO_OFF_UNCONTROLLED
    }

    [ComImport, Guid("6CFDCAB5-FC47-42A5-9241-074B58830E73"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IMediaRadioManager
    {
        [PreserveSig]
        int GetRadioInstances(out IRadioInstanceCollection ppCollection);
    }

    [ComImport, Guid("E5791FAE-5665-4E0C-95BE-5FDE31644185"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IRadioInstanceCollection
    {
        [PreserveSig]
        int GetCount(out UInt32 pcInstance);

        [PreserveSig]
        int GetAt(UInt32 uIndex, out IRadioInstance ppRadioInstance);
    }

    [ComImport, Guid("70AA1C9E-F2B4-4C61-86D3-6B9FB75FD1A2"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IRadioInstance
    {
        [PreserveSig]
        int GetRadioManagerSignature(out Guid pguidSignature);

        [PreserveSig]
        int GetInstanceSignature([MarshalAs(UnmanagedType.BStr)] out string pbstrId);

        [PreserveSig]
        int GetFriendlyName(UInt32 lcid, [MarshalAs(UnmanagedType.BStr)] out string pbstrName);

        [PreserveSig]
        int GetRadioState(out DEVICE_RADIO_STATE pRadioState);

        [PreserveSig]
        int SetRadioState(DEVICE_RADIO_STATE radioState, UInt32 uTimeoutSec);
    }
}
