// Stand-in for the MediaInfoNET wrapper: hands each call on to the real MediaInfo library (libmediainfo.so.0).
using System;
using System.Runtime.InteropServices;

namespace MediaInfoNET
{
    /// <summary>
    /// One MediaInfo handle. The library's narrow entry points are used, in UTF-8, since its wide
    /// ones take a 4-byte wchar_t on Linux.
    /// </summary>
    public class MediaInfo
    {
        const string Library = "libmediainfo.so.0";

        [DllImport(Library)]
        static extern IntPtr MediaInfoA_New();
        [DllImport(Library)]
        static extern void MediaInfoA_Delete(IntPtr handle);
        [DllImport(Library)]
        static extern UIntPtr MediaInfoA_Open(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string fileName);
        [DllImport(Library)]
        static extern void MediaInfoA_Close(IntPtr handle);
        [DllImport(Library)]
        static extern IntPtr MediaInfoA_Option(IntPtr handle, [MarshalAs(UnmanagedType.LPUTF8Str)] string option, [MarshalAs(UnmanagedType.LPUTF8Str)] string value);
        [DllImport(Library)]
        static extern IntPtr MediaInfoA_Inform(IntPtr handle, UIntPtr reserved);

        IntPtr _handle;

        public MediaInfo()
        {
            _handle = MediaInfoA_New();
            MediaInfoA_Option(_handle, "CharSet", "UTF-8");
        }

        ~MediaInfo()
        {
            MediaInfoA_Delete(_handle);
        }

        public int Open(string fileName)
        {
            return (int)MediaInfoA_Open(_handle, fileName);
        }

        public void Close()
        {
            MediaInfoA_Close(_handle);
        }

        public string Option_(string option, string value)
        {
            return Marshal.PtrToStringUTF8(MediaInfoA_Option(_handle, option, value));
        }

        public string Inform()
        {
            return Marshal.PtrToStringUTF8(MediaInfoA_Inform(_handle, UIntPtr.Zero));
        }
    }
}
