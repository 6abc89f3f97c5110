/*
 * Typed reads and writes built on the 16-bit device calls. 32-bit values use block calls of size
 * 2, and 16-bit values and bools use single-device calls. The result code is passed back
 * unchanged, and reads treat 0 as success, leaving the out value zero or false on any other code.
 */
namespace SysaLix.MxComponent
{
  public static class MxActUtlTypeExt
  {
    public static int WriteInt32(this IMxActUtlType plc, string address, int value)
    {
      // Size 2 covers the two 16-bit words that a 32-bit value occupies; CastHelper decides the
      // word order.
      return plc.MxWriteDeviceBlock2(address, 2, CastHelper.ToShort(value));
    }

    public static int ReadInt32(this IMxActUtlType plc, string address, out int value)
    {
      var ret = plc.MxReadDeviceBlock2(address, 2, out short[] buffer);
      if (ret == 0)
      {
        // The value is rebuilt from the two words only when the read succeeded, so a failed read
        // never touches the buffer.
        value = CastHelper.BitCast<int, short>(buffer);
      }
      else
      {
        value = 0;
      }
      return ret;
    }
    
    public static int WriteUInt32(this IMxActUtlType plc, string address, uint value)
    {
      return plc.MxWriteDeviceBlock2(address, 2, CastHelper.ToShort(value));
    }

    public static int ReadUInt32(this IMxActUtlType plc, string address, out uint value)
    {
      // Preset so that the early return on failure leaves the value at 0.
      value = 0;
      var ret = plc.MxReadDeviceBlock2(address, 2, out short[] buffer);
      if (ret != 0)
      {
        return ret;
      }
      value = CastHelper.BitCast<uint, short>(buffer);
      return ret;
    }

    public static int WriteSingle(this IMxActUtlType plc, string address, float value)
    {
      return plc.MxWriteDeviceBlock2(address, 2, CastHelper.ToShort(value));
    }

    public static int ReadSingle(this IMxActUtlType plc, string address, out float value)
    {
      var ret = plc.MxReadDeviceBlock2(address, 2, out short[] buffer);
      if (ret == 0)
      {
        value = CastHelper.BitCast<float, short>(buffer);
      }
      else
      {
        value = 0;
      }
      return ret;
    }

    public static int WriteInt16(this IMxActUtlType plc, string address, short value)
    {
      return plc.MxSetDevice2(address, value);
    }

    public static int ReadInt16(this IMxActUtlType plc, string address, out short value)
    {
      return plc.MxGetDevice2(address, out value);
    }

    public static int WriteUint16(this IMxActUtlType plc, string address, ushort value)
    {
      // The unsigned value goes through BitCast instead of a checked conversion, so values above
      // short.MaxValue do not throw here.
      return plc.MxSetDevice2(address, CastHelper.BitCast<short, ushort>(value));
    }

    public static int ReadUint16(this IMxActUtlType plc, string address, out ushort value)
    {
      var ret = plc.MxGetDevice2(address, out short buffer);
      if (ret == 0)
      {
        value = CastHelper.BitCast<ushort, short>(buffer);
      }
      else
      {
        value = 0;
      }

      return ret;
    }
    
    public static int WriteBool(this IMxActUtlType plc, string address, bool value)
    {
      // true is written as 1 and false as 0.
      return plc.MxSetDevice2(address, (short) (value ? 1 : 0));
    }

    public static int ReadBool(this IMxActUtlType plc, string address, out bool bit)
    {
      var ret = plc.MxGetDevice2(address, out short value);
      if (ret != 0)
      {
        bit = false;
        return ret;
      }
      
      // Only a stored 1 reads as true; 2 or -1, for example, give false even though they are
      // nonzero.
      bit = value == 1;
      return ret;
    }
  }
}
