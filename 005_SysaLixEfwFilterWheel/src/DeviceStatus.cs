/*
 * Wheel states for DeviceBase.Status; NotReady, being 0, is the initial value.
 */
namespace SysaLix.EfwFilterWheel
{
	public enum DeviceStatus
	{
		NotReady = 0, 
		Init = 1, 
		Ready = 2, 
		Busy = 3
	}
}
