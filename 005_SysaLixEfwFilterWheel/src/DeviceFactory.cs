/*
 * Enumerates connected wheels through the native library and builds Device objects for them; the
 * static Instance offers one shared factory.
 */
using static SysaLix.EfwFilterWheel.EFWdll;
using SysaLix.Common;

namespace SysaLix.EfwFilterWheel
{
	public class DeviceFactory
	{
		public static DeviceFactory Instance { get; } = new DeviceFactory();

		public ActionResult<int[]> GetDeviceList()
		{
			int deviceCount = EFWdll.GetNum();

			int[] devIds = new int[deviceCount];
			for (var i = 0; i < deviceCount; i++)
			{
				EFWdll.GetID(i, out int ID);
				devIds[i] = ID;
			}

			return new ActionResult<int[]>(devIds);
		}

		/// <summary>
		/// Scans indexes 0 to GetNum()-1 for a matching ID; when none matches it returns a result
		/// with code -1 and message NotFound.
		/// </summary>
		public ActionResult<Device> GetDevice(int id)
		{
			int devCounter = EFWdll.GetNum();

			for (var i = 0; i < devCounter; i++)
			{
				var ret = EFWdll.GetID(i, out int ID);
				if (ret == EFW_ERROR_CODE.EFW_SUCCESS && ID == id)
				    return new ActionResult<Device>(new Device(ID));
			}

			return new ActionResult<Device>(-1, "NotFound");
		}
	}
}
