namespace KeyboardBacklight.Modules.DarkenCalibration.Helper
{
    /// <summary>
    /// How a tried value turned out; Poor and Over rank below Acceptable.
    /// </summary>
    public enum Assessment
    {
        Poor = 0,
        Over = 1,
        Acceptable = 2
    }
}
