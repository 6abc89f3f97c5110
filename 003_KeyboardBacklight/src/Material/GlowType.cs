namespace KeyboardBacklight.Material
{
    /// <summary>
    /// Kind of glow area: a key character, or an indicator lamp.
    /// </summary>
    public enum GlowType
    {
        Char = 0,
        Indicator = 1
    }
}
