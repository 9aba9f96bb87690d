using System.Runtime.InteropServices;

namespace Quavilor.Interop
{
    /// <summary>
    /// The file header of a .bmp file (Win32 BITMAPFILEHEADER, 14 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 2)]
    public struct BITMAPFILEHEADER
    {
        /// <summary>
        /// The file type "BM".
        /// </summary>
        public const ushort BM = 0x4D42;

        public ushort bfType;
        public int bfSize;
        public ushort bfReserved1;
        public ushort bfReserved2;
        public int bfOffsetBits;
    }

    /// <summary>
    /// The header of a device-independent bitmap (Win32 BITMAPINFOHEADER, 40 bytes).
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct BITMAPINFOHEADER
    {
        public int biSize;
        public int biWidth;
        public int biHeight;
        public ushort biPlanes;
        public ushort biBitCount;
        public int biCompression;
        public int biSizeImage;
        public int biXPelsPerMeter;
        public int biYPelsPerMeter;
        public int biClrUsed;
        public int biClrImportant;
    }
}
