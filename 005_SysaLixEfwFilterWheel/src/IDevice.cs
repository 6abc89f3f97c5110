/*
 * Public contract for a filter wheel, implemented by DeviceBase, adding calibration.
 */
namespace SysaLix.EfwFilterWheel
{
	public interface IDevice : ICalibration
	{
		int Id { get; }

		int Position { get; }

		int NumberOfFilter { get; }

		bool Open();

		bool Close();

		bool SetPosition(int position);
	}
}
