/*
 * Declares the managed side of a native video API. It holds constants, enums whose numeric values
 * must match the native ones, structs laid out for marshaling, and cdecl callback delegates that
 * native code calls with an opaque context pointer. Everything is nested in one class, so callers
 * write ApiDefs.Name. Nothing here keeps state or calls native code itself.
 */
using System;
using System.Runtime.InteropServices;

namespace OscarWpfSample.Wrapper
{
    public class ApiDefs
    {
        /// <summary>
        /// A handle equal to 0 means no valid handle.
        /// </summary>
        public const int OSCAR_INVALID_HANDLE = 0;

        /// <summary>
        /// Eight consecutive 16-bit fields in the Win32 SYSTEMTIME order, so the struct takes 16
        /// bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEMTIME
        {
            [MarshalAs(UnmanagedType.U2)]
            public Int16 Year;

            [MarshalAs(UnmanagedType.U2)]
            public Int16 Month;

            [MarshalAs(UnmanagedType.U2)]
            public Int16 DayOfWeek;

            [MarshalAs(UnmanagedType.U2)]
            public Int16 Day;

            [MarshalAs(UnmanagedType.U2)]
            public Int16 Hour;

            [MarshalAs(UnmanagedType.U2)]
            public Int16 Minute;

            [MarshalAs(UnmanagedType.U2)]
            public Int16 Second;

            [MarshalAs(UnmanagedType.U2)]
            public Int16 Milliseconds;

            /// <summary>
            /// Converts to UTC first, so a local time is stored as its UTC equivalent. DayOfWeek
            /// becomes Sunday 0 through Saturday 6, and Milliseconds ranges 0 to 999.
            /// </summary>
            public SYSTEMTIME(DateTime dt)
            {
                dt = dt.ToUniversalTime();
                Year = (short)dt.Year;
                Month = (short)dt.Month;
                DayOfWeek = (short)dt.DayOfWeek;
                Day = (short)dt.Day;
                Hour = (short)dt.Hour;
                Minute = (short)dt.Minute;
                Second = (short)dt.Second;
                Milliseconds = (short)dt.Millisecond;
            }
        }

        /// <summary>
        /// Two 32-bit halves of one 64-bit value, low half first. Combine them as
        /// ((ulong)DateTimeHigh &lt;&lt; 32) | DateTimeLow.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct FILETIME
        {
            public uint DateTimeLow;
            public uint DateTimeHigh;
        }

        /// <summary>
        /// Native code calls these delegates directly, so keep a reference to each instance for as
        /// long as native code may call it; otherwise the garbage collector can reclaim it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OscarCallback(IntPtr context, Int32 result);

        /// <summary>
        /// With CharSet.Ansi the string fields marshal as ANSI char pointers. The bool fields
        /// marshal as 4-byte Win32 BOOLs by default, not as single bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct OscarCameraInfo
        {
            public String id;

            public string name;

            public string ipAddress;

            public Int32 integrationId;

            public string manufacturer;

            public string model;

            public Int32 numStreams;

            public IntPtr streamInfo;

            public bool audio;

            public string accessUrl;

            public bool ptzEnabled;

            public bool afzEnabled;

            public bool focusEnabled;

            public bool hiddenEnabled;

            public bool motionDetection;

            public string protocol;

            public string status;
        }

        /// <summary>
        /// The video codecs take the values 0 to 3. The audio codecs start at 101 and count up, so
        /// AAC is 103 and PCM_S16LE is 104.
        /// </summary>
        public enum OscarCodecType
        {
            UnknownCodec,
            Mjpeg,
            Mpeg4,
            H264,
            G711 = 101,
            G726,
            AAC,
            PCM_S16LE
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OscarConnectDvrCallback(IntPtr context, Int32 result, UInt32 dvrHandle);

        /// <summary>
        /// data and size describe a native buffer. To get managed bytes, copy size bytes from data,
        /// for example with Marshal.Copy.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OscarExportCallback(IntPtr context, Int32 result, Int32 finished, IntPtr data, Int32 size);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OscarExportImageCallback(IntPtr context, Int32 result, Int32 finished, IntPtr data, Int32 size);

        /// <summary>
        /// The option fields are 32-bit integers, not bool, so the layout is three 4-byte values.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct OscarExportOptions
        {
            public Int32 includeAudio;

            public Int32 quality;

            public Int32 limitResolution;
        }

        public enum OscarFillMode
        {
            Original,
            Stretch
        }

        public enum OscarFrameFormat
        {
            // Converts and scales to 24 bit RGB
            OscarFormatRgb24,

            // Packed YUV422 planar where Y U Y V values are sampled for every two horizontal pixels
            OscarFormatYuy2,

            // Planar YUV420 where Y is sampled for every pixel vertically and horizontally, 
            // U and V are sampled for every two rows and columns
            OscarFormatYv12,
        }

        /// <summary>
        /// The 8-byte timestamp comes first, so the struct takes 16 bytes with no padding.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct OscarFrameInfo
        {
            public UInt64 timestamp;

            public Int32 width;

            public Int32 height;
        }

        // level can be from the OscarLogLevels enum
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OscarLogCallback(IntPtr context, Int32 level, string message);

        // Possible levels for log messages from the api library
        public enum OscarLogLevels
        {
            /// <summary>
            /// Lower numbers are more severe: 1 is fatal and 6 is debug.
            /// </summary>
            OSCAR_LOG_FATAL = 1,
            OSCAR_LOG_ERROR = 2,
            OSCAR_LOG_WARNING = 3,
            OSCAR_LOG_NOTICE = 4,
            OSCAR_LOG_INFO = 5,
            OSCAR_LOG_DEBUG = 6
        }

        /// <summary>
        /// Without a StructLayout attribute a C# struct still defaults to sequential layout. Width
        /// is right minus left.
        /// </summary>
        public struct RECT
        {
            public int left;        // x position of upper-left corner
            public int top;         // y position of upper-left corner
            public int right;       // x position of lower-right corner
            public int bottom;      // y position of lower-right corner
        }

        public enum OscarMediaStatus
        {
            Idle,
            Starting,
            MediaPresent,
            NoMediaPresent,
            Error
        }

        /// <summary>
        /// ApiException casts raw native ints to this enum. A code not listed here prints as its
        /// number.
        /// </summary>
        public enum OscarResultCodes
        {
            ORESULT_OK = 0,
            ORESULT_ALREADY = 1,
            ORESULT_UNKNOWN_ERROR = 2,
            ORESULT_BAD_HANDLE = 3,
            ORESULT_INVALID_ARG = 4,
            ORESULT_OUT_OF_MEMORY = 5,
            ORESULT_REQUEST_FAILED = 6,
            ORESULT_BAD_RESPONSE = 7,
            ORESULT_NOT_AUTHORIZED = 8,
            ORESULT_BAD_HOSTNAME = 9,
            ORESULT_CONNECT_FAILED = 10,
            ORESULT_RESPONSE_TIMEOUT = 11,
            ORESULT_UNKNOWN_CAMERA = 12,
            ORESULT_NO_STREAM = 13,
            ORESULT_NO_FRAME = 14,
            ORESULT_NO_NEW_FRAME = 15,
            ORESULT_BUF_TOO_SMALL = 16,
            ORESULT_CANT_CONVERT_FRAME = 17,
            ORESULT_CLOUD_CONNECT_FAILED = 18,
            ORESULT_EXPORT_FAILED = 19
        }

        public enum OscarStreamError
        {
            StreamNoError,
            StreamUnknownError,
            StreamConnectFailed,
            StreamConnectionLost,
            StreamSenderError,
            StreamDecodeError,
            StreamNotAuthorized,
            StreamLimitReached
        }

        /// <summary>
        /// Under the default packing a 4-byte gap follows the 32-bit codec field, so the struct
        /// takes 24 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct OscarStreamInfo
        {
            public ApiDefs.OscarCodecType codecType;
            public double bitrate;
            public double frameRate;
        }

        public enum OscarStreamType
        {
            OscarLiveHigh,
            OscarLiveMedium,
            OscarLiveLow,
            OscarSearchHigh,
            OscarSearchLow
        }

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OscarTimeCallback(IntPtr context, Int32 result, UInt64 systemTime);

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void OscarVideoStatusCallback(IntPtr context, Int32 status);

        /// <summary>
        /// The managed form of a stream entry, with a typed stream kind. StreamInfo below carries
        /// the same data as a plain Int32 for marshaling.
        /// </summary>
        public struct StreamDefinitions
        {
            public ApiDefs.OscarStreamType Type;
            public string Name;
            public string RtspUrl;
        }

        /// <summary>
        /// Pack=1 removes padding. The type is 4 bytes followed by two ANSI string pointers, which
        /// makes 20 bytes on 64-bit and 12 on 32-bit.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct StreamInfo
        {
            public Int32 type;
            public string name;
            public string rtspUrl;
        }
    }
}
