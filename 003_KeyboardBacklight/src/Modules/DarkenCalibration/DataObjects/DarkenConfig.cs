/*
 * Sets the calibration grid. By default it is 4×4, with each region drawn at 45% of its cell size.
 */
namespace KeyboardBacklight.Modules.DarkenCalibration.DataObjects
{
    public class DarkenConfig
    {
        public int Columns { get; set; } = 4;

        public int Rows { get; set; } = 4;

        public float CellScale { get; set; } = 0.45f;
    }
}
