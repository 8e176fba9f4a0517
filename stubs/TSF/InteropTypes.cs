// Stand-in for TSF.InteropTypes (not served here): Win32 value types used by the Text Services Framework declarations.
using System;
using System.Runtime.InteropServices;

namespace TSF.InteropTypes
{
    /// <summary>
    /// A COM result code. An enum rather than a struct, so that COM methods returning it keep the
    /// native convention of a plain 32-bit return value.
    /// </summary>
    public enum HRESULT : int
    {
        S_OK = 0,
    }

    public static class HRESULTExtensions
    {
        extension(HRESULT hr)
        {
            public int Code => (int)hr;
        }
    }

    /// <summary>
    /// A Win32 LANGID (16 bits).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct LangID
    {
        public ushort Value;

        public LangID(ushort value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// TF_INPUTPROCESSORPROFILE in the Windows SDK layout.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct TF_INPUTPROCESSORPROFILE
    {
        public uint dwProfileType;
        public LangID langid;
        public Guid clsid;
        public Guid guidProfile;
        public Guid catid;
        public IntPtr hklSubstitute;
        public uint dwCaps;
        public IntPtr HKL;
        public uint dwFlags;
    }
}
