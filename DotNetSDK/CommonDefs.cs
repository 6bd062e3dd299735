/*
 * Holds what EposSDK and its control form share: the point layout, the mode and error enums, the
 * numbers of the window messages exchanged with the server, two user32 imports and word-splitting
 * helpers. The custom message numbers start at 0x8001, inside the WM_APP range, so they cannot
 * clash with system messages.
 */
using System;
using System.Runtime.InteropServices;

namespace DotNetSDK
{
	/// <summary>
	/// Types, messages and Win32 calls shared by EposSDK and its ControlForm.
	/// </summary>
	public class CommonDefs
	{
		#region Types

		/// <summary>
		/// Sequential layout keeps the seven 16-bit fields in declaration order when the point is
		/// marshalled.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public class EpointStruct
		{
			public short x;
			public short y;
			public short z;
			public short p;
			public short type;
			public short baseID;
			public short terminalID;
		}

		public enum EposDevcieMode
		{
			EPOS_MOUSE_MODE = 0,
			EPOS_PEN_MODE = 1
		}

		/// <summary>
		/// EposSDK stores these in its error code, and GetErrorString returns the member name, so
		/// renaming a member changes the reported text that the tests compare.
		/// </summary>
		public enum ERRORS
		{
			EPOS_NO_ERROR = 0,
			EPOS_INTERNAL_ERROR,
			EPOS_SERVER_DOES_NOT_EXISTS,
			EPOS_CLIENT_DOES_NOT_EXISITS,
			EPOS_OPERATION_TIMEOUT
		}

		public enum MESSAGES
		{
			WM_COPYDATA = 0x004A,
			EPOSMSG_CONNECT = 0x8001,
			EPOSMSG_DISCONNECT = 0x8002,
			EPOSMSG_DEVICECHANGE = 0x8003,
			EPOSMSG_DEVICECOUNT = 0x8004,
			GET_DEVICECOUNT_MESSAGE = 0x8005,
			EPOSMSG_GET_HW_ID = 0x8006,
			EPOSMSG_GET_DEVICE_MODE = 0x8007,
			GET_DEVICE_MODE = 0x8008,
			EPOSMSG_SET_DEVICE_MODE = 0x8009,
			EPOSMSG_SET_MOUSE_MODE = 0x800A,
			EPOSMSG_SET_PEN_MODE = 0x800B,
			EPOSMSG_SCAN_DEVICES = 0x800C,
			EPOSMSG_PAUSE = 0x800D,
			EPOSMSG_SENDMEONLY = 0x800E,
			EPOSMSG_EXCLUSIVE_MODE = 0x800F,
			EPOSMSG_REG_UPDATE = 0x8010,
			EPOSMSG_POINT_X_Y = 0x8011,
			EPOSMSG_POINT_Z_P = 0x8012,
			EPOSMSG_POINT_TYPE = 0x8013,
			GET_SER_VER_MESSAGE = 0x8014,
			SET_DSPID_MESSAGE = 0x8015
		}

		#endregion

		#region Win32

		public class Win32
		{
			/// <summary>
			/// Mirrors the Win32 COPYDATASTRUCT sent with WM_COPYDATA: a caller-defined value, a
			/// byte count and a pointer to the bytes.
			/// </summary>
			[StructLayout(LayoutKind.Sequential)]
			public struct CopyDataStruct
			{
				public IntPtr dwData;
				public int cbData;
				public IntPtr lpData;
			}

			[DllImport("user32.dll")]
			public static extern int FindWindow(string lpClassName, string lpWindowName);

			[DllImport("user32.dll")]
			public static extern int PostMessage(IntPtr hWnd, int Msg, IntPtr wParam, IntPtr lParam);
		}

		#endregion

		#region Helpers

		/// <summary>
		/// Example: 0x00030002 gives 2 here and 3 from HightWord; the mask keeps both results in
		/// 0..65535, so -1 gives 65535 from each.
		/// </summary>
		public static int LowWord(int in_Value)
		{
			return in_Value & 0xFFFF;
		}

		public static int HightWord(int in_Value)
		{
			return (in_Value >> 16) & 0xFFFF;
		}

		#endregion
	}

	public delegate void DeviceDisconnectDelegate(int in_ID);
	public delegate void DeviceArrivalDelegate(int in_ID);
	public delegate void DeviceTimeOutDelegate(int in_ID);
	public delegate void DeviceEnumDelegate(int in_ID);
	public delegate void SwitchToMouseMode(int in_BaseID);
	public delegate void SwitchToPenMode(int in_BaseID);
	public delegate void GetPoint(CommonDefs.EpointStruct in_Point);
}
