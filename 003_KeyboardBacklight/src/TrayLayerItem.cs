/*
 * Holds one layer's captured image, exposure, spectrum data, current reading and result, keyed by
 * its fixed layer index.
 */
using System;
using SysaLix.Cocoa.SDK;
using KeyboardBacklight.Modules;

namespace KeyboardBacklight
{
    public sealed class TrayLayerItem : IDisposable
    {
        /// <summary>
        /// Stays -1 until a reading is stored; the tray code logs negative readings as failures.
        /// </summary>
        public float Current { get; set; } = -1;

        public TrayLayerItem(int index)
        {
            Index = index;
        }
        public ImagePack ImagePack { get; set; }
        public int Exposure { get; set; }
        public WaveData[] WaveData { get; set; }
        public ResultType Result { get; set; }
        public bool Enabled { get; set; }
        public KeyData[] KeyData { get; set; }

        public RegionData[] RegionData { get; set; }
        public int Index { get; }
        public float AvgLv { get; set; }

        /// <summary>
        /// Releases only the image pack; other arrays need no disposal.
        /// </summary>
        public void Dispose()
        {
            ImagePack?.Dispose();
        }
    }
}
