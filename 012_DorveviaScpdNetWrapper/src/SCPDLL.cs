using System;
using System.Runtime.InteropServices;

namespace Dorvevia.ScpdNet.Wrapper
{
    /// <summary>
    /// The entry points of the controller driver library scpd_net.dll. Under Mono the assembly's
    /// .config maps scpd_net.dll to the shared library that stands in for it.
    /// </summary>
    public static class SCPDLL
    {
        private const string DllName = "scpd_net.dll";

        /// <summary>
        /// Posts one configuration command (a CFG_CMND buffer). True when the driver took it.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool scpCfgCmnd(IntPtr cfgCmnd);

        /// <summary>
        /// The size of one CFG_CMND buffer as the driver expects it.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetCfgCmndSize();

        /// <summary>
        /// Writes a line to the driver's debug output when level is enabled.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Ansi)]
        public static extern void scpDebug(int level, string text);

        /// <summary>
        /// The driver's version packed one byte each as a.b.c.d.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int scpGetDllVersion();

        /// <summary>
        /// The tag given to the last command posted to a controller; its command status reply
        /// carries the same tag.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int scpGetTagLastPosted(short scp);

        /// <summary>
        /// Converts a controller's time stamp (seconds since 1970, UTC) to its local time.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        public static extern int GetScpLocalTime(short scp, int time);

        /// <summary>
        /// Takes the next reply from the driver's queue into buffer. True when one was there.
        /// </summary>
        [DllImport(DllName, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool scpGetMessage(IntPtr buffer, int size);
    }
}
