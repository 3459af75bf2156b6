using System;
using System.Runtime.InteropServices;

namespace MibeTo
{
    /// <summary>
    /// 用來裝 handle 的建構型別。
    /// (hold a handle structural type.)
    /// </summary>
    /// <remarks>
    /// 原型別是 <c>struct tagHICON*</c>。
    /// </remarks>
    [StructLayout(LayoutKind.Sequential)]
    internal struct HICON
    {
        /// <summary>
        /// One pointer with sequential layout, so it has the size of the native handle it wraps.
        /// </summary>
        public HICON(IntPtr handle)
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
        /// <param name="hicon">一個 HANDLE struct。
        /// (An instance of HANDLE struct.)
        /// </param>
        public static implicit operator IntPtr(HICON hicon)
        {
            // Implicit both ways, with no validation; a zero handle converts as is.
            return hicon.Handle;
        }

        /// <summary>
        /// 將 <see cref="IntPtr"/> 轉為特化 struct。
        /// (Convert the <see cref="IntPtr"/> as this specialized struct.)
        /// </summary>
        /// <param name="ptr">一個 <see cref="IntPtr"/> 實體。
        /// (An instance of <see cref="IntPtr"/>.)
        /// </param>
        public static implicit operator HICON(IntPtr ptr)
        {
            return new HICON(ptr);
        }
    }

    /// <summary>
    /// 用來裝 handle 的建構型別。
    /// (hold a handle structural type.)
    /// </summary>
    /// <remarks>
    /// 原型別是 <c>struct tagHDC*</c>。
    /// </remarks>
    [StructLayout(LayoutKind.Sequential)]
    internal struct HDC
    {
        /// <summary>
        /// Same single-pointer layout as HICON.
        /// </summary>
        public HDC(IntPtr handle)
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
        /// <param name="hdc">一個 HANDLE struct。
        /// (An instance of HANDLE struct.)
        /// </param>
        public static implicit operator IntPtr(HDC hdc)
        {
            // Implicit both ways, so HDC values pass directly to IntPtr parameters and back.
            return hdc.Handle;
        }

        /// <summary>
        /// 將 <see cref="IntPtr"/> 轉為特化 struct。
        /// (Convert the <see cref="IntPtr"/> as this specialized struct.)
        /// </summary>
        /// <param name="ptr">一個 <see cref="IntPtr"/> 實體。
        /// (An instance of <see cref="IntPtr"/>.)
        /// </param>
        public static implicit operator HDC(IntPtr ptr)
        {
            return new HDC(ptr);
        }
    }

    /// <summary>
    /// 用來裝 handle 的建構型別。
    /// (hold a handle structural type.)
    /// </summary>
    /// <remarks>
    /// 原型別是 <c>struct tagHBITMAP*</c>。
    /// </remarks>
    [StructLayout(LayoutKind.Sequential)]
    internal struct HBITMAP
    {
        /// <summary>
        /// Unlike the other handle structs, Handle here has a setter. Because the struct is a value
        /// type, setting it on a copy leaves the original unchanged.
        /// </summary>
        public HBITMAP(IntPtr handle)
        {
            Handle = handle;
        }

        /// <summary>
        /// 取得 unmanaged handle。
        /// (Get unmanaged handle.)
        /// </summary>
        public IntPtr Handle { get; set; }

        /// <summary>
        /// 將此 struct 轉為 <see cref="IntPtr"/>。
        /// (Convert this struct as <see cref="IntPtr"/>.)
        /// </summary>
        /// <param name="hbitmap">一個 HANDLE struct。
        /// (An instance of HANDLE struct.)
        /// </param>
        public static implicit operator IntPtr(HBITMAP hbitmap)
        {
            // The conversion copies the current Handle value, so later changes through the setter
            // are not reflected in the IntPtr already returned.
            return hbitmap.Handle;
        }

        /// <summary>
        /// 將 <see cref="IntPtr"/> 轉為特化 struct。
        /// (Convert the <see cref="IntPtr"/> as this specialized struct.)
        /// </summary>
        /// <param name="ptr">一個 <see cref="IntPtr"/> 實體。
        /// (An instance of <see cref="IntPtr"/>.)
        /// </param>
        public static implicit operator HBITMAP(IntPtr ptr)
        {
            return new HBITMAP(ptr);
        }
    }

    /// <summary>
    /// 用來裝 handle 的建構型別。
    /// (hold a handle structural type.)
    /// </summary>
    /// <remarks>
    /// 原型別是 <c>struct tagHGDIOBJ*</c>。
    /// </remarks>
    [StructLayout(LayoutKind.Sequential)]
    internal struct HGDIOBJ
    {
        /// <summary>
        /// Same single-pointer layout as the other handle structs.
        /// </summary>
        public HGDIOBJ(IntPtr handle)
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
        /// <param name="hgdiobj">一個 HANDLE struct。
        /// (An instance of HANDLE struct.)
        /// </param>
        public static implicit operator IntPtr(HGDIOBJ hgdiobj)
        {
            // Implicit both ways, with no validation of the pointer.
            return hgdiobj.Handle;
        }

        /// <summary>
        /// 將 <see cref="IntPtr"/> 轉為特化 struct。
        /// (Convert the <see cref="IntPtr"/> as this specialized struct.)
        /// </summary>
        /// <param name="ptr">一個 <see cref="IntPtr"/> 實體。
        /// (An instance of <see cref="IntPtr"/>.)
        /// </param>
        public static implicit operator HGDIOBJ(IntPtr ptr)
        {
            return new HGDIOBJ(ptr);
        }
    }
}
