/*
 * Contract for devices that can run a calibration, reporting success as bool.
 */
namespace SysaLix.EfwFilterWheel
{
	public interface ICalibration
	{
		bool Calibrate();
	}
}
