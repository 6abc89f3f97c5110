/*
 * Reinterprets the raw bytes of unmanaged values through pointers, splitting values into 16-bit
 * words or rebuilding values from words, in machine byte order with no numeric conversion.
 */
namespace SysaLix.MxComponent
{
    public static class CastHelper
    {
        public static unsafe short[] ToShort<T>(T value) where T: unmanaged {
            // Takes the first two 16-bit words of the value's bytes; on a little-endian machine
            // 1.0f (0x3F800000) gives {0x0000, 0x3F80}.
            short* vs = (short*)&value;
            return new short[] { vs[0], vs[1] };
        }

        /// <summary>
        /// 任意类型位转换
        /// </summary>
        public static unsafe T BitCast<T>(short u1, short u2) where T : unmanaged
        {

            var t = default(T);
            var ptr = (byte*)&t;
            *(short*)ptr = u1;
            *(short*)(ptr + 2) = u2;
            return *(T*)ptr;
        }

        /// <summary>
        /// 任意类型位转换
        /// </summary>
        public static unsafe T BitCast<T, TIn>(params TIn[] u1) where T: unmanaged where TIn: unmanaged
        {
            // Inputs are laid back to back on the stack, so four shorts fill 8 bytes that are then
            // read as one T.
            var len = u1.Length * sizeof(TIn);
            var mem = stackalloc byte[len];
            for (int i = 0; i < u1.Length; i++)
            {
                *(TIn*)(mem + sizeof(TIn) * i) = u1[i];
            }
            return *(T*)mem;
        }

        /// <summary>
        /// 类型位转换
        /// </summary>
        public static unsafe T BitCast<T, TIn>(TIn u1) where T:unmanaged where TIn:unmanaged {
            return *(T*)&u1;
        }
    }
}
