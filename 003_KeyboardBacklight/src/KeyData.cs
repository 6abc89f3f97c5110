/*
 * Immutable pair of a key's name and its Lv value, fixed at construction.
 */
namespace KeyboardBacklight
{
    public readonly struct KeyData
    {
        public KeyData(string keyName,float lv)
        {
            KeyName = keyName;
            Lv = lv;
        }

        public string KeyName { get; }
        public float Lv { get; }
    }
}
