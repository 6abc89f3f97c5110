/*
 * Holds a spectrum as an array of wavelength–intensity pairs.
 */
namespace KeyboardBacklight.Modules.DarkenCalibration.Contexts
{
    public class SpectrumInfo
    {
        public SpectrumInfoPair[] SpectrumInfoPairs { get; set; }

        public struct SpectrumInfoPair
        {
            public int WaveLen;

            public float Intensity;
        }

    }
}
