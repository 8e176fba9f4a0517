// Stand-in for TSF.TypeLib (not served here): the Text Services Framework (msctf) COM interfaces, constants and
// GUIDs TsfUtil calls, with every vtable slot up to the last called one in the Windows SDK order. Declarations only.
using System;
using System.Runtime.InteropServices;
using TSF.InteropTypes;

namespace TSF.TypeLib
{
    public enum TF_IPP_FLAG : uint
    {
        TF_IPP_FLAG_ENABLED = 0x00000002,
    }

    public enum TF_IPPMF : uint
    {
        TF_IPPMF_DONTCARECURRENTINPUTLANGUAGE = 0x00000004,
    }

    /// <summary>
    /// Only the flag in use is declared here, while the TSF header defines further TF_SFT bits that
    /// this enum can name only through a cast.
    /// </summary>
    public enum TF_SFT : uint
    {
        TF_SFT_HIDDEN = 0x00000008,
    }

    public static class Guids
    {
        public static readonly Guid GUID_TFCAT_TIP_KEYBOARD = new Guid("34745c63-b2f0-4784-8b67-5e12c8701a31");
    }

    [ComImport, Guid("ea1ea136-19df-11d7-a6d2-00065b84435c"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITfUIElementSink
    {
        [PreserveSig]
        HRESULT BeginUIElement(uint dwUIElementId, [MarshalAs(UnmanagedType.Bool)] ref bool pbShow);

        [PreserveSig]
        HRESULT UpdateUIElement(uint dwUIElementId);

        [PreserveSig]
        HRESULT EndUIElement(uint dwUIElementId);
    }

    [ComImport, Guid("71c6e74d-0f28-11d8-a82a-00065b84435c"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IEnumTfInputProcessorProfiles
    {
        [PreserveSig]
        HRESULT Clone(out IEnumTfInputProcessorProfiles ppEnum);

        /// <summary>
        /// Reset and Skip follow Next in the msctf interface and are not declared in this stub, so
        /// they cannot be called through it.
        /// </summary>
        [PreserveSig]
        HRESULT Next(uint ulCount, ref TF_INPUTPROCESSORPROFILE pProfile, ref uint pcFetch);
    }

    [ComImport, Guid("71c6e74c-0f28-11d8-a82a-00065b84435c"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITfInputProcessorProfileMgr
    {
        [PreserveSig]
        HRESULT ActivateProfile(uint dwProfileType, LangID langid, ref Guid clsid, ref Guid guidProfile, IntPtr hkl, TF_IPPMF dwFlags);

        [PreserveSig]
        HRESULT DeactivateProfile(uint dwProfileType, LangID langid, ref Guid clsid, ref Guid guidProfile, IntPtr hkl, uint dwFlags);

        [PreserveSig]
        HRESULT GetProfile(uint dwProfileType, LangID langid, ref Guid clsid, ref Guid guidProfile, IntPtr hkl, out TF_INPUTPROCESSORPROFILE pProfile);

        [PreserveSig]
        HRESULT EnumProfiles(LangID langid, out IEnumTfInputProcessorProfiles ppEnum);

        [PreserveSig]
        HRESULT ReleaseInputProcessor(ref Guid rclsid, uint dwFlags);

        [PreserveSig]
        HRESULT RegisterProfile(ref Guid rclsid, LangID langid, ref Guid guidProfile,
            [MarshalAs(UnmanagedType.LPWStr)] string pchDesc, uint cchDesc,
            [MarshalAs(UnmanagedType.LPWStr)] string pchIconFile, uint cchFile, uint uIconIndex,
            IntPtr hklsubstitute, uint dwPreferredLayout, [MarshalAs(UnmanagedType.Bool)] bool bEnabledByDefault, uint dwFlags);

        [PreserveSig]
        HRESULT UnregisterProfile(ref Guid rclsid, LangID langid, ref Guid guidProfile, uint dwFlags);

        [PreserveSig]
        HRESULT GetActiveProfile(ref Guid catid, out TF_INPUTPROCESSORPROFILE pProfile);
    }

    /// <summary>
    /// The language-bar manager (class ebb08c45-6c4a-4fdc-ae53-4eb8c4c7db8e). The sink and manager
    /// interfaces of the slots before ShowFloating are passed as plain IUnknown.
    /// </summary>
    [ComImport, Guid("87955690-e627-11d2-8ddb-00105a2799b5"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface ITfLangBarMgr
    {
        [PreserveSig]
        HRESULT AdviseEventSink([MarshalAs(UnmanagedType.IUnknown)] object pSink, IntPtr hwnd, uint dwflags, out uint pdwCookie);

        [PreserveSig]
        HRESULT UnAdviseEventSink(uint dwCookie);

        [PreserveSig]
        HRESULT GetThreadMarshalInterface(uint dwThreadId, uint dwType, ref Guid riid, [MarshalAs(UnmanagedType.IUnknown)] out object ppunk);

        [PreserveSig]
        HRESULT GetThreadLangBarItemMgr(uint dwThreadId, [MarshalAs(UnmanagedType.IUnknown)] out object pplbie, out uint pdwThreadid);

        [PreserveSig]
        HRESULT GetInputProcessorProfiles(uint dwThreadId, [MarshalAs(UnmanagedType.IUnknown)] out object ppaip, out uint pdwThreadid);

        [PreserveSig]
        HRESULT RestoreLastFocus(out uint dwThreadId, [MarshalAs(UnmanagedType.Bool)] bool fPrev);

        [PreserveSig]
        HRESULT SetModalInput([MarshalAs(UnmanagedType.IUnknown)] object pSink, uint dwThreadId, uint dwFlags);

        [PreserveSig]
        HRESULT ShowFloating(TF_SFT dwFlags);
    }
}
