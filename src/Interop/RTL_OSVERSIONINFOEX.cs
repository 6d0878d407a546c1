/*
 * Sequential Unicode layout of native OS version data. ByValTStr with SizeConst 128 embeds the
 * service-pack text inline as 128 UTF-16 characters.
 */
using System.Runtime.InteropServices;

namespace quameVik.CoreCefSharp.Interop
{
    /// <summary>
    /// 系统API，系统版本信息.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct RTL_OSVERSIONINFOEX
    {
        internal uint dwOSVersionInfoSize;

        internal uint dwMajorVersion;

        internal uint dwMinorVersion;

        internal uint dwBuildNumber;

        internal uint dwPlatformId;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        internal string szCSDVersion;
    }
}
