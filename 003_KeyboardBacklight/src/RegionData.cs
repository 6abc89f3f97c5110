namespace KeyboardBacklight
{
    /// <summary>
    /// Immutable summary of one keyboard region: its average luminance and its uniformity.
    /// </summary>
    public readonly struct RegionData
    {
        /// <summary>
        /// The values are stored exactly as given; no range check is made.
        /// </summary>
        public RegionData(string regionName,float avgLv,float uniformity)
        {
            RegionName = regionName;
            AvgLv = avgLv;
            Uniformity = uniformity;
        }

        public string RegionName { get; }

        public float AvgLv { get; }

        public float Uniformity { get; }
    }
}
