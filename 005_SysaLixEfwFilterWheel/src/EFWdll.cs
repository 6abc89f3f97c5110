/*
 * Wraps the native filter wheel library through P/Invoke, declaring each entry point twice: once
 * against EFW_filter.dll and once against EFW_filter_x64.dll, both cdecl. Each public static
 * method checks IntPtr.Size at call time and forwards to the 64-bit import when it is 8, otherwise
 * to the 32-bit one, so only the DLL matching the process bitness is loaded. Results come back as
 * EFW_ERROR_CODE values, apart from GetNum, which returns a plain count; Device and DeviceFactory
 * test these against EFW_SUCCESS.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SysaLix.EfwFilterWheel
{
	internal class EFWdll
	{
		/// <summary>
		/// Layout matches the native property record: an int ID, a 64-byte name buffer and an int
		/// slot count; the sequential default layout for structs keeps fields in this order.
		/// </summary>
		public struct EFW_INFO
		{
		    public int ID;
			/// <summary>
			/// ByValArray with SizeConst 64 marshals the name inline as exactly 64 single bytes
			/// rather than as a pointer.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 64, ArraySubType = UnmanagedType.U1)]
			public byte[] name;
			public int slotNum;

		    /// <summary>
		    /// Decodes the buffer as ASCII and strips trailing zero bytes; bytes 'A','B' followed
		    /// by 62 zeros give "AB".
		    /// </summary>
		    public string Name => Encoding.ASCII.GetString(name).TrimEnd('\0');
		}

	    /// <summary>
	    /// Values after EFW_SUCCESS count up implicitly, so INVALID_INDEX is 1, REMOVED is 4,
	    /// ERROR_STATE is 6 and GENERAL_ERROR is 7; Device.ProcessCode closes the wheel on those
	    /// last three.
	    /// </summary>
	    public enum EFW_ERROR_CODE
        {
        	EFW_SUCCESS = 0,
        	EFW_ERROR_INVALID_INDEX,
        	EFW_ERROR_INVALID_ID,
        	EFW_ERROR_INVALID_VALUE,
        	EFW_ERROR_REMOVED, /* failed to find the filter wheel, maybe the filter wheel has been removed */
        	EFW_ERROR_MOVING,/*filter wheel is moving*/
        	EFW_ERROR_ERROR_STATE,/*filter wheel is in error state*/
            EFW_ERROR_GENERAL_ERROR,/* other error*/
            EFW_ERROR_END = -1
        }

        /// <summary>
        /// Each import pair shares an EntryPoint so both names bind the same native function in the
        /// two DLLs; the 32 and 64 suffixes exist only on the managed side.
        /// </summary>
        [DllImport("EFW_filter.dll", EntryPoint = "EFWGetNum", CallingConvention = CallingConvention.Cdecl)]
        private static extern int EFWGetNum32();
        [DllImport("EFW_filter_x64.dll", EntryPoint = "EFWGetNum", CallingConvention = CallingConvention.Cdecl)]
        private static extern int EFWGetNum64();

        [DllImport("EFW_filter.dll", EntryPoint = "EFWGetID", CallingConvention = CallingConvention.Cdecl)]
        private static extern EFW_ERROR_CODE EFWGetID32(int index, out int ID);
        [DllImport("EFW_filter_x64.dll", EntryPoint = "EFWGetID", CallingConvention = CallingConvention.Cdecl)]
        private static extern EFW_ERROR_CODE EFWGetID64(int index, out int ID);

        [DllImport("EFW_filter.dll", EntryPoint = "EFWGetProperty", CallingConvention = CallingConvention.Cdecl)]
        private static extern EFW_ERROR_CODE EFWGetProperty32(int ID, out EFW_INFO pInfo);
        [DllImport("EFW_filter_x64.dll", EntryPoint = "EFWGetProperty", CallingConvention = CallingConvention.Cdecl)]
        private static extern EFW_ERROR_CODE EFWGetProperty64(int ID, out EFW_INFO pInfo);

        [DllImport("EFW_filter.dll", EntryPoint = "EFWOpen", CallingConvention = CallingConvention.Cdecl)]
        private static extern EFW_ERROR_CODE EFWOpen32(int ID);
        [DllImport("EFW_filter_x64.dll", EntryPoint = "EFWOpen", CallingConvention = CallingConvention.Cdecl)]
        private static extern EFW_ERROR_CODE EFWOpen64(int ID);

        [DllImport("EFW_filter.dll", EntryPoint = "EFWClose", CallingConvention = CallingConvention.Cdecl)]
        private static extern EFW_ERROR_CODE EFWClose32(int ID);
        [DllImport("EFW_filter_x64.dll", EntryPoint = "EFWClose", CallingConvention = CallingConvention.Cdecl)]
        private static extern EFW_ERROR_CODE EFWClose64(int ID);

        [DllImport("EFW_filter.dll", EntryPoint = "EFWGetPosition", CallingConvention = CallingConvention.Cdecl)]
        private static extern EFW_ERROR_CODE EFWGetPosition32(int ID, out int pPosition);
        [DllImport("EFW_filter_x64.dll", EntryPoint = "EFWGetPosition", CallingConvention = CallingConvention.Cdecl)]
        private static extern EFW_ERROR_CODE EFWGetPosition64(int ID, out int pPosition);

        [DllImport("EFW_filter.dll", EntryPoint = "EFWSetPosition", CallingConvention = CallingConvention.Cdecl)]
        private static extern EFW_ERROR_CODE EFWSetPosition32(int ID, int Position);
        [DllImport("EFW_filter_x64.dll", EntryPoint = "EFWSetPosition", CallingConvention = CallingConvention.Cdecl)]
        private static extern EFW_ERROR_CODE EFWSetPosition64(int ID, int Position);

        /// <summary>
        /// The bool is marshalled as a one-byte value (I1) rather than the default four-byte Win32
        /// BOOL.
        /// </summary>
        [DllImport("EFW_filter.dll", EntryPoint = "EFWSetDirection", CallingConvention = CallingConvention.Cdecl)]
        private static extern EFW_ERROR_CODE EFWSetDirection32(int ID, [MarshalAs(UnmanagedType.I1)] bool bUnidirectional);
        [DllImport("EFW_filter_x64.dll", EntryPoint = "EFWSetDirection", CallingConvention = CallingConvention.Cdecl)]
        private static extern EFW_ERROR_CODE EFWSetDirection64(int ID, [MarshalAs(UnmanagedType.I1)] bool bUnidirectional);

        /// <summary>
        /// Same one-byte marshalling applies to the out direction flag.
        /// </summary>
        [DllImport("EFW_filter.dll", EntryPoint = "EFWGetDirection", CallingConvention = CallingConvention.Cdecl)]
        private static extern EFW_ERROR_CODE EFWGetDirection32(int ID, [MarshalAs(UnmanagedType.I1)] out bool bUnidirectional);
        [DllImport("EFW_filter_x64.dll", EntryPoint = "EFWGetDirection", CallingConvention = CallingConvention.Cdecl)]
        private static extern EFW_ERROR_CODE EFWGetDirection64(int ID, [MarshalAs(UnmanagedType.I1)] out bool bUnidirectional);

        [DllImport("EFW_filter.dll", EntryPoint = "EFWCalibrate", CallingConvention = CallingConvention.Cdecl)]
        private static extern EFW_ERROR_CODE EFWCalibrate32(int ID);
        [DllImport("EFW_filter_x64.dll", EntryPoint = "EFWCalibrate", CallingConvention = CallingConvention.Cdecl)]
        private static extern EFW_ERROR_CODE EFWCalibrate64(int ID);

      
        /// <summary>
        /// Returns a count rather than an error code; DeviceFactory sizes its ID array from it.
        /// </summary>
        public static int GetNum()
        {
            if (IntPtr.Size == 8)
            {
                return EFWGetNum64();
            }
            else
            {
                return EFWGetNum32();
            }
        }

        /// <summary>
        /// Maps an enumeration index, 0 up to GetNum()-1, to the wheel's ID, which the other calls
        /// take.
        /// </summary>
        public static EFW_ERROR_CODE GetID(int index, out int ID)
        {
            if (IntPtr.Size == 8)
            {
                return EFWGetID64(index, out ID);
            }
            else
            {
                return EFWGetID32(index, out ID);
            }
        }

        /// <summary>
        /// Fills EFW_INFO for an ID; OpenInternal calls it right after Open and treats failure as
        /// an open failure.
        /// </summary>
        public static EFW_ERROR_CODE GetProperty(int ID, out EFW_INFO pInfo)
        {
            if (IntPtr.Size == 8)
            {
                return EFWGetProperty64(ID, out pInfo);
            }
            else
            {
                return EFWGetProperty32(ID, out pInfo);
            }
        }

        /// <summary>
        /// Device passes the result to ProcessCode, so a removed or faulted wheel is closed again
        /// at once.
        /// </summary>
        public static EFW_ERROR_CODE Open(int ID)
        {
            if (IntPtr.Size == 8)
            {
                return EFWOpen64(ID);
            }
            else
            {
                return EFWOpen32(ID);
            }
        }

        /// <summary>
        /// Its code alone decides whether DeviceBase.Close resets IsOpened and Status.
        /// </summary>
        public static EFW_ERROR_CODE Close(int ID)
        {
            if (IntPtr.Size == 8)
            {
                return EFWClose64(ID);
            }
            else
            {
                return EFWClose32(ID);
            }
        }

        /// <summary>
        /// Device treats a pPosition of -1 as a wheel still turning and polls this every 100 ms.
        /// </summary>
        public static EFW_ERROR_CODE GetPosition(int ID, out int pPosition)
        {
            if (IntPtr.Size == 8)
            {
                return EFWGetPosition64(ID, out pPosition);
            }
            else
            {
                return EFWGetPosition32(ID, out pPosition);
            }
        }

        /// <summary>
        /// Device follows each successful call with WaitForStop, polling GetPosition until the
        /// target slot shows.
        /// </summary>
        public static EFW_ERROR_CODE SetPosition(int ID, int Position)
        {
            if (IntPtr.Size == 8)
            {
                return EFWSetPosition64(ID, Position);
            }
            else
            {
                return EFWSetPosition32(ID, Position);
            }
        }

        public static EFW_ERROR_CODE GetDirection(int ID, out bool bUnidirectional)
        {
            if (IntPtr.Size == 8)
            {
                return EFWGetDirection64(ID, out bUnidirectional);
            }
            else
            {
                return EFWGetDirection32(ID, out bUnidirectional);
            }
        }

        public static EFW_ERROR_CODE SetDirection(int ID, bool bUnidirectional)
        {
            if (IntPtr.Size == 8)
            {
                return EFWSetDirection64(ID, bUnidirectional);
            }
            else
            {
                return EFWSetDirection32(ID, bUnidirectional);
            }
        }

        /// <summary>
        /// Device waits after this call for position 0, the slot it expects calibration to finish
        /// on.
        /// </summary>
        public static EFW_ERROR_CODE Calibrate(int ID)
        {
            if (IntPtr.Size == 8)
            {
                return EFWCalibrate64(ID);
            }
            else
            {
                return EFWCalibrate32(ID);
            }
        }
	}
}
