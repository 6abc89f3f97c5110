/*
 * Drives one filter wheel, addressed by its native ID, through the EFWdll wrappers, supplying the
 * hooks DeviceBase calls. Opening, moving and calibrating poll GetPosition every 100 ms on the
 * calling thread until the wheel settles, so these calls block. Codes signalling a removed or
 * faulted wheel go through ProcessCode, which closes the device.
 */
using static SysaLix.EfwFilterWheel.EFWdll;
using System.Threading;

namespace SysaLix.EfwFilterWheel
{
	public class Device : DeviceBase
	{
		public override int Id { get; }

        /// <summary>
        /// Queried from the native library on every get; a failed read also yields -1.
        /// </summary>
        public override int Position
		{
			get
			{
				if (EFWdll.GetPosition(Id, out var pos) != EFW_ERROR_CODE.EFW_SUCCESS)
				    return -1;

				return pos;
			}
		}

		/// <summary>
		/// Fixed at 8, so DeviceBase.SetPosition rejects any slot above 7.
		/// </summary>
		public override int NumberOfFilter { get; } = 8;

		public Device(int id)
		{
			Id = id;
		}

		protected override bool OpenInternal()
		{
			if (IsOpened)
			    return true;

			var ret = EFWdll.Open(Id);
			ProcessCode(ret);
			if (ret != EFW_ERROR_CODE.EFW_SUCCESS)
				return false;

			// temporarily implementation just for get the status
			ret = EFWdll.GetProperty(Id, out EFW_INFO info);
			ProcessCode(ret);
			if (ret != EFW_ERROR_CODE.EFW_SUCCESS)
				return false;

			ProcessCode(ret);
			ret = EFWdll.GetPosition(Id, out int pos);
			// A -1 position, or a failed read, means the wheel is still moving, so this waits
			// until it reports a slot.
			if (ret != EFW_ERROR_CODE.EFW_SUCCESS || pos == -1)
			{
				Status = DeviceStatus.Busy;

				while (pos == -1)
				{
					if (EFWdll.GetPosition(Id, out pos) != EFW_ERROR_CODE.EFW_SUCCESS)
						return false;

					Thread.Sleep(100);
				}
			}

			return true;
		}

		protected override bool CloseInternal()
		{
			var ret = EFWdll.Close(Id);

			return ret == EFW_ERROR_CODE.EFW_SUCCESS;
		}

		/// <summary>
		/// Reopens through OpenInternal, returns early when the wheel already sits at the slot,
		/// then blocks in WaitForStop until it arrives.
		/// </summary>
		protected override bool SetPositionInternal(int position)
		{
			if (!OpenInternal())
                return false;

			if (Position == position)
			    return true;

			var ret = EFWdll.SetPosition(Id, position);
			ProcessCode(ret);

			if (ret != EFW_ERROR_CODE.EFW_SUCCESS)
				return false;

			return WaitForStop(position);
		}

		/// <summary>
		/// Loops until GetPosition reports targetPos; a failed read ends the wait with false.
		/// </summary>
		private bool WaitForStop(int targetPos)
		{
			int pos = -1;

			while (pos != targetPos)
			{
				var ret = EFWdll.GetPosition(Id, out pos);

				ProcessCode(ret);
				if (ret != EFW_ERROR_CODE.EFW_SUCCESS)
					return false;

				Thread.Sleep(100);
			}

			return true;
		}

		protected override bool CalibrateInternal()
		{
            var ret = EFWdll.Calibrate(Id);
            ProcessCode(ret);

            if (ret != EFW_ERROR_CODE.EFW_SUCCESS)
                return false;

            return WaitForStop(0);
        }

		/// <summary>
		/// Through Close, a successful native close sets Status to NotReady and IsOpened to false;
		/// other codes leave the device as it is.
		/// </summary>
		private void ProcessCode(EFW_ERROR_CODE code)
		{
			switch (code)
			{
				case EFW_ERROR_CODE.EFW_ERROR_REMOVED:
				case EFW_ERROR_CODE.EFW_ERROR_ERROR_STATE:
				case EFW_ERROR_CODE.EFW_ERROR_GENERAL_ERROR:
					Close();
					break;
			}
		}
	}
}
