using System;
using System.Runtime.InteropServices;

namespace MibeTo
{
    /// <summary>
    /// 用來裝 handle 的建構型別。
    /// (hold a handle structural type.)
    /// </summary>
    /// <remarks>
    /// 原型別是 <c>struct tagHWND*</c>。
    /// <para>
    /// 此 struct 會於 tlbimp.exe 建構 unmanaged 函式庫時所使用。
    /// </para>
    /// <seealso href="https://docs.microsoft.com/zh-tw/openspecs/windows_protocols/ms-oaut/ee504bc2-8f05-452b-b478-36b1e804e125"/>
    /// </remarks>
    [StructLayout(LayoutKind.Sequential)]
    internal struct HWND
    {
        /// <summary>
        /// The only field is the pointer, laid out sequentially, so the struct has the size and
        /// layout of a bare pointer and can stand in for one in interop signatures.
        /// </summary>
        public HWND(IntPtr handle)
        {
            Handle = handle;
        }

        /// <summary>
        /// 取得 unmanaged handle。
        /// (Get unmanaged handle.)
        /// </summary>
        public IntPtr Handle { get; }

        /// <summary>
        /// 將此 struct 轉為 <see cref="IntPtr"/>。
        /// (Convert this struct as <see cref="IntPtr"/>.)
        /// </summary>
        /// <param name="hwnd">一個 HWND struct。
        /// (An instance of HWND struct.)
        /// </param>
        public static implicit operator IntPtr(HWND hwnd)
        {
            // The conversion works in both directions and does no check, so a zero handle passes
            // through unchanged.
            return hwnd.Handle;
        }

        /// <summary>
        /// 將 <see cref="IntPtr"/> 轉為特化 struct。
        /// (Convert the <see cref="IntPtr"/> as this specialized struct.)
        /// </summary>
        /// <param name="ptr">一個 <see cref="IntPtr"/> 實體。
        /// (An instance of <see cref="IntPtr"/>.)
        /// </param>
        public static implicit operator HWND(IntPtr ptr)
        {
            return new HWND(ptr);
        }
    }

    /// <summary>
    /// 用來裝 handle 的建構型別。
    /// (hold a handle structural type.)
    /// </summary>
    /// <remarks>
    /// 原型別是 <c>struct tagHANDLE*</c>。
    /// </remarks>
    [StructLayout(LayoutKind.Sequential)]
    internal struct HANDLE
    {
        /// <summary>
        /// Same layout as HWND: one pointer, sequential, the size of a bare pointer.
        /// </summary>
        public HANDLE(IntPtr handle)
        {
            Handle = handle;
        }

        /// <summary>
        /// 取得 unmanaged handle。
        /// (Get unmanaged handle.)
        /// </summary>
        public IntPtr Handle { get; }

        /// <summary>
        /// 將此 struct 轉為 <see cref="IntPtr"/>。
        /// (Convert this struct as <see cref="IntPtr"/>.)
        /// </summary>
        /// <param name="handle">一個 HANDLE struct。
        /// (An instance of HANDLE struct.)
        /// </param>
        public static implicit operator IntPtr(HANDLE handle)
        {
            // Implicit both ways, so HANDLE and IntPtr can be swapped freely in calls and
            // assignments.
            return handle.Handle;
        }

        /// <summary>
        /// 將 <see cref="IntPtr"/> 轉為特化 struct。
        /// (Convert the <see cref="IntPtr"/> as this specialized struct.)
        /// </summary>
        /// <param name="ptr">一個 <see cref="IntPtr"/> 實體。
        /// (An instance of <see cref="IntPtr"/>.)
        /// </param>
        public static implicit operator HANDLE(IntPtr ptr)
        {
            return new HANDLE(ptr);
        }
    }
}
