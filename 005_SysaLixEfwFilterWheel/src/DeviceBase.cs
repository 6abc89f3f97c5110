/*
 * Gives every wheel a shared public surface: Open, Close, SetPosition and Calibrate guard state
 * and raise events, then call the abstract Internal hooks a subclass supplies. SetPosition and
 * Calibrate open the device first, so callers need not call Open. Status changes raise
 * StatusChanged only when the value actually differs.
 */
using System;

namespace SysaLix.EfwFilterWheel
{
	public abstract class DeviceBase : IDevice, ICalibration
	{
		public event EventHandler<ChangeEventArgs<int>> ChangingFilter;
		public event EventHandler<ChangeEventArgs<int>> FilterChanged;
		public event EventHandler<ChangeEventArgs<DeviceStatus>> StatusChanged;

		private DeviceStatus _status;

		public abstract int Id { get; }
		public abstract int Position { get; }
		public abstract int NumberOfFilter { get; }

		protected abstract bool OpenInternal();
		protected abstract bool CloseInternal();
		protected abstract bool SetPositionInternal(int position);
		protected abstract bool CalibrateInternal();

		public bool IsOpened { get; protected set; }

		public DeviceStatus Status
		{
			get => _status;
			protected set
            {
                if (_status == value)
					return;

				var from = _status;
				_status = value;

				OnStatusChanged(from, value);
            }
		}

		public bool Open()
		{
			if (IsOpened)
			    return true;

			if (!OpenInternal())
			    return false;

			IsOpened = true;

			return IsOpened;
		}

		/// <summary>
		/// Status and IsOpened reset only when the native close succeeds; on failure both keep
		/// their values.
		/// </summary>
		public bool Close()
		{
			if (!CloseInternal())
				return false;

			Status = DeviceStatus.NotReady;
			IsOpened = false;

			return true;
		}

		public bool SetPosition(int position)
		{
			if (!Open())
                return false;

            // Reads the current slot once so both events report the same From value; for example
            // moving from 2 to 5 raises ChangingFilter(2,5) before the move and FilterChanged(2,5)
            // after it succeeds.
            var from = Position;
			if (from == position)
			    return true;

			// Upper bound only: with 8 filters a request for 8 returns false before any event
			// fires.
			if (position > NumberOfFilter - 1)
				return false;

            OnChangingFilter(from, position);
            if (!SetPositionInternal(position))
            	return false;

            OnFilterChanged(from, position);

            return true;
		}

		public bool Calibrate()
		{
            if (!Open())
                return false;

            // Init marks calibration in progress; if CalibrateInternal fails the status stays
            // Init.
            Status = DeviceStatus.Init;
            if (!CalibrateInternal())
                return false;

            Status = DeviceStatus.Ready;
            return true;
        }

        protected virtual void OnChangingFilter(int from, int to)
		{
			ChangingFilter?.Invoke(this, new ChangeEventArgs<int>(from, to));
		}

		protected virtual void OnFilterChanged(int from, int to)
		{
			FilterChanged?.Invoke(this, new ChangeEventArgs<int>(from, to));
		}

		protected virtual void OnStatusChanged(DeviceStatus from, DeviceStatus to)
		{
			StatusChanged?.Invoke(this, new ChangeEventArgs<DeviceStatus>(from, to));
		}
	}
}
