/*
 * A named pair of upper and lower bounds, both held as strings.
 */
namespace KeyboardBacklight.Material
{
    internal class Limit
    {
        public string Name { get; set; }
        public string Upper { get; set; }
        public string Lower { get; set; }
    }
}
