/*
 * Plain value structs for lux meter and colorimeter results: brightness and colour at an image
 * point, and CIE colour coordinates as xy, xyY, XYZ and uv, with only XYZ held in double.
 */
using System.Drawing;

namespace LuxmeterColorimeterCaller
{
    // 亮度测量结果：亮度及其位置
    public struct LuxInfo
    {
        public double Brightness;
        public Point Position;
    }

    public struct RGB
    {
        public float R;
        public float G;
        public float B;
    }

    public struct RGBInfo
    {
        public RGB Color;
        public Point Position;
    }

    public struct CIExy
    {
        public float x;
        public float y;
    }

    /// <summary>
    /// The xy chromaticity together with the luminance Y.
    /// </summary>
    public struct CIExyY
    {
        public float x;
        public float y;
        public float Y;
    }

    public struct CIEXYZ
    {
        public double X;
        public double Y;
        public double Z;
    }

    public struct CIEuv
    {
        public float u;
        public float v;
    }

    // 像素亮度与照度的对应点
    public struct PixLux
    {
        public float PixVal;
        public float LuxVal;
    }
}
