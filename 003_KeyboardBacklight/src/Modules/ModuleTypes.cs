using System;
using SysaLix.Imaging;
using SysaLix.Imaging.Files;

namespace KeyboardBacklight.Modules
{
    /// <summary>
    /// The four backlight layers; DetectItem slot i drives light (Light)i.
    /// </summary>
    public enum Light
    {
        White = 0,
        Red = 1,
        Green = 2,
        Blue = 3
    }

    /// <summary>
    /// Where the light is switched for: the inspection station.
    /// </summary>
    public enum KeyboardLightEnv
    {
        Inspection
    }

    /// <summary>
    /// One sample of a spectrum: wavelength in nm and intensity.
    /// </summary>
    public struct WaveData
    {
        public float WaveLen;
        public int Intensity;
    }

    /// <summary>
    /// A spectrum reading with the settings it was taken with.
    /// </summary>
    public class SpectrumData
    {
        public int Exposure { get; set; } = 1000;
        public int BlackLevel { get; set; }
        public WaveData[] WaveData { get; set; }
    }

    /// <summary>
    /// The R, G, B and Y planes of one capture; disposing the pack disposes the planes.
    /// </summary>
    public sealed class ImagePack : IDisposable
    {
        public BitmapData R { get; set; }
        public BitmapData G { get; set; }
        public BitmapData B { get; set; }
        public BitmapData Y { get; set; }

        /// <summary>
        /// A pack owning copies of the planes; missing planes stay missing.
        /// </summary>
        public ImagePack CloneData()
        {
            return new ImagePack
            {
                R = R?.CloneData(true),
                G = G?.CloneData(true),
                B = B?.CloneData(true),
                Y = Y?.CloneData(true)
            };
        }

        public void Dispose()
        {
            R?.Dispose();
            G?.Dispose();
            B?.Dispose();
            Y?.Dispose();
        }
    }
}
