/*
 * The same typed helpers for a client object, each forwarding to the matching IMxActUtlType
 * extension on client.Proxy. The word layout, size-2 block calls and zero-on-failure reads all
 * come from MxActUtlTypeExt, and this class adds no behavior. Overload resolution picks this class
 * or MxActUtlTypeExt by the receiver's static type.
 */
namespace SysaLix.MxComponent
{
  public static class MxActUtlTypeExt2
  {
    public static int WriteInt32(this IMxActUtlTypeClient plc, string address, int value)
    {
      // Binds to MxActUtlTypeExt.WriteInt32 because Proxy is an IMxActUtlType, not a client.
      return plc.Proxy.WriteInt32(address, value);
    }

    public static int ReadInt32(this IMxActUtlTypeClient plc, string address, out int value)
    {
      return plc.Proxy.ReadInt32(address, out value);
    }
    
    public static int WriteUInt32(this IMxActUtlTypeClient plc, string address, uint value)
    {
      return plc.Proxy.WriteUInt32(address, value);
    }

    public static int ReadUInt32(this IMxActUtlTypeClient plc, string address, out uint value)
    {
      // On a failed read, the value is 0 because the inner method presets it before reading.
      return plc.Proxy.ReadUInt32(address, out value);
    }

    public static int WriteSingle(this IMxActUtlTypeClient plc, string address, float value)
    {
      return plc.Proxy.WriteSingle(address, value);
    }

    public static int ReadSingle(this IMxActUtlTypeClient plc, string address, out float value)
    {
      return plc.Proxy.ReadSingle(address, out value);
    }

    public static int WriteInt16(this IMxActUtlTypeClient plc, string address, short value)
    {
      return plc.Proxy.WriteInt16(address, value);
    }

    public static int ReadInt16(this IMxActUtlTypeClient plc, string address, out short value)
    {
      return plc.Proxy.ReadInt16(address, out value);
    }

    public static int WriteUint16(this IMxActUtlTypeClient plc, string address, ushort value)
    {
      return plc.Proxy.WriteUint16(address, value);
    }

    public static int ReadUint16(this IMxActUtlTypeClient plc, string address, out ushort value)
    {
      // The method name keeps its existing "Uint16" spelling, so callers must match it exactly.
      return plc.Proxy.ReadUint16(address, out value);
    }
    
    public static int WriteBool(this IMxActUtlTypeClient plc, string address, bool value)
    {
      return plc.Proxy.WriteBool(address, value);
    }

    public static int ReadBool(this IMxActUtlTypeClient plc, string address, out bool bit)
    {
      // The bit is true only when the device word equals 1, and false on any failed read.
      return plc.Proxy.ReadBool(address, out bit);
    }
  }
}
