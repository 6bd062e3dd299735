/*
 * Receives window messages from the pen device service and turns them into SDK callbacks and reply
 * values. WndProc builds a shared point from a series of messages, or takes a whole point from
 * WM_COPYDATA. When a page size is set it maps the point from base-station coordinates to page
 * coordinates with ConvertCoordinateBStoPage, then hands it to EposSDK.PointReceive. Replies to
 * queries store a value and signal WaitForMessageEvent so a waiting caller can read it.
 * ReadRegistry loads the calibration and base-station placement that the mapping uses, and runs
 * again on each EPOSMSG_REG_UPDATE.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Threading;
using System.Diagnostics;
using Microsoft.Win32;
using System.Drawing;
using System.Drawing.Imaging;

namespace DotNetSDK
{
	/// <summary>
	///Internal form for EposSDK.
	/// </summary>
	class ControlForm : Form
	{
		#region Constants
		private const string REG_EPOS_MouseEmulator = @"Software\Epos Technologies\MouseEmulator";
		#endregion
		#region Private Memebrs

		private const string EPOS_REG_KEY = "Software\\Epos Technologies\\Chipset Settings";

		/// <summary>
		/// Point built up across separate messages; its fields keep their last values until the
		/// type message forwards it.
		/// </summary>
		private CommonDefs.EpointStruct m_Point = new CommonDefs.EpointStruct();

		private int				m_DeviceCount;

		private	long			m_PageWidth;
		private	long			m_PageHeight;
		private int				m_DeviceType;
		private int				m_DspMethod;
		private int				m_DeviceID;
		private int				m_HWID;

		/// <summary>
		/// Calibration read by ReadRegistry and used only by placement 8 of
		/// ConvertCoordinateBStoPage; sin_Angle and cos_Angle are cached from cal_Angle so each
		/// point needs no trigonometry.
		/// </summary>
		private int				cal_CenterX, cal_CenterY;
		private float			cal_Step;
		private float			cal_Angle;
		private float			sin_Angle, cos_Angle;
		private int				BaseStationPlace;

		#endregion

		#region Public Members
		/// <summary>
		/// Auto-reset: each Set releases one waiter, and the query cases below store their result
		/// before calling Set.
		/// </summary>
		public AutoResetEvent	WaitForMessageEvent=new AutoResetEvent(false);
		public GetPoint			m_Callback;
		
		public EposSDK m_SDK;

		private float ClipsDistance = 210;
		private float ClipsAngleDistance = 310;

		#endregion
		#region Events

		public int HWID
		{
			get { return m_HWID; }
			set { m_HWID = value; }
		}

		public int DeviceID
		{
			get { return m_DeviceID; }
			set { m_DeviceID = value; }
		}

		public int DspMethod
		{
			get { return m_DspMethod; }
			set { m_DspMethod = value; }
		}

		private string m_Version = "";

		public string Version
		{
			get { return m_Version; }
			set { m_Version = value; }
		}

		public long PageWidth
		{
			get { return this.m_PageWidth; }
			set { this.m_PageWidth = value; }
		}

		public long PageHeight
		{
			get { return this.m_PageHeight; }
			set { this.m_PageHeight = value; }
		}

		public int DeviceCount
		{
			get { return m_DeviceCount; }
		}

		public CommonDefs.EposDevcieMode DeviceType
		{
			get { return (CommonDefs.EposDevcieMode)m_DeviceType; }
		}
		#endregion
		#region Private

		#region Messages Processing

		protected override void WndProc(ref System.Windows.Forms.Message m)
		{
			// Every message, handled or not, still reaches base.WndProc at the end.
			CommonDefs.MESSAGES Msg = (CommonDefs.MESSAGES)m.Msg;

			switch (Msg)
			{
				#region Connection Status Messages
				case CommonDefs.MESSAGES.EPOSMSG_DEVICECHANGE:
					{
						if (this.m_SDK != null)
						{

							// Clears any leftover signal before the SDK handlers run for the
							// device change.
							WaitForMessageEvent.Reset();
							switch (m.WParam.ToInt32())
							{
								case 1:
									{
										m_SDK.DevArr(m.LParam.ToInt32());
									} break;
								case 2:
									{
										m_SDK.DevDisconnect(m.LParam.ToInt32());

									} break;
								case 3:
									{
										m_SDK.DevEnum(m.LParam.ToInt32());

									} break;
								case 4:
									{
										m_SDK.DevTimeOut(m.LParam.ToInt32());

									} break;
							}

						}


						// The device event also goes out as a point: its type is 100 plus the
						// WParam code, so code 2 arrives as type 102, with the base ID taken from
						// LParam.
						m_Point.type = (short)(100 + m.WParam.ToInt32());
						m_Point.baseID = (short)m.LParam.ToInt32();
						m_SDK.PointReceive(m_Point);


					} break;


				#endregion
				#region Device Enumeration Status Messages

				case CommonDefs.MESSAGES.EPOSMSG_GET_HW_ID:
					{
						this.HWID = m.LParam.ToInt32();
						this.WaitForMessageEvent.Set();
					} break;

				#endregion
				#region Point Messages

				case CommonDefs.MESSAGES.EPOSMSG_POINT_X_Y:
					{
						// LParam packs two 16-bit values, x in the low word and y in the high
						// word; the same packing is used for z and p below.
						this.m_Point.x = (short)CommonDefs.LowWord(m.LParam.ToInt32());
						this.m_Point.y = (short)CommonDefs.HightWord(m.LParam.ToInt32());

					} break;

				case CommonDefs.MESSAGES.EPOSMSG_POINT_Z_P:
					{
						this.m_Point.z = (short)CommonDefs.LowWord(m.LParam.ToInt32());
						this.m_Point.p = (short)CommonDefs.HightWord(m.LParam.ToInt32());

					} break;

				case CommonDefs.MESSAGES.EPOSMSG_POINT_TYPE:
					{
						// The type message completes the point. WParam carries base ID (low) and
						// terminal ID (high), and only the high word of LParam is used as the
						// type, so x, y, z and p must already have been set by earlier messages.
						this.m_Point.baseID = (short)CommonDefs.LowWord(m.WParam.ToInt32());
						this.m_Point.terminalID = (short)CommonDefs.HightWord(m.WParam.ToInt32());

						this.m_Point.type = (short)CommonDefs.HightWord(m.LParam.ToInt32());


						// Conversion is skipped until both page dimensions are nonzero, so raw
						// base-station coordinates are forwarded.
						if (this.m_PageWidth != 0 && this.m_PageHeight != 0)
						{
							this.m_Point = ConvertCoordinateBStoPage(this.m_Point);
						}

						m_SDK.PointReceive(this.m_Point);

					} break;

				case CommonDefs.MESSAGES.WM_COPYDATA:
					{
						CommonDefs.Win32.CopyDataStruct cds;
						cds = (CommonDefs.Win32.CopyDataStruct)Marshal.PtrToStructure(m.LParam, typeof(CommonDefs.Win32.CopyDataStruct));

						#region Signal point arrived 

						// A fresh struct is filled from the copied block, so no field from earlier
						// partial messages carries over.
						this.m_Point = new CommonDefs.EpointStruct();
						Marshal.PtrToStructure(cds.lpData, this.m_Point);

						if (this.m_PageWidth != 0 && this.m_PageHeight != 0)
						{
							this.m_Point = ConvertCoordinateBStoPage(this.m_Point);
						}

						m_SDK.PointReceive(this.m_Point);

						#endregion
						// Remembers which base sent the last full point.
						this.m_DeviceID = this.m_Point.baseID;
					} break;
				#endregion
				#region Application Settings
				case CommonDefs.MESSAGES.EPOSMSG_REG_UPDATE:
					{
						ReadRegistry();
					} break;
				#endregion
				#region Exclusive Mode
				case CommonDefs.MESSAGES.EPOSMSG_SET_MOUSE_MODE:
					{

						m_SDK.SetMouseMode(m.LParam.ToInt32());

					} break;
				case CommonDefs.MESSAGES.EPOSMSG_SET_PEN_MODE:
					{

						m_SDK.SetPenMode(m.LParam.ToInt32());

					} break;

				#endregion
				#region Server Functions
				case CommonDefs.MESSAGES.GET_DEVICECOUNT_MESSAGE:
					{
						this.m_DeviceCount = m.WParam.ToInt32();
						this.WaitForMessageEvent.Set();
					} break;
				case CommonDefs.MESSAGES.GET_SER_VER_MESSAGE:
					{
						try
						{
							m_Version = Marshal.PtrToStringUni(m.WParam);
						}
						catch (System.Exception ex)
						{
							System.Diagnostics.Trace.WriteLine(ex.Message);
						}
						this.WaitForMessageEvent.Set();
					} break;

				case CommonDefs.MESSAGES.SET_DSPID_MESSAGE:
					{
						try
						{
							m_DspMethod = m.WParam.ToInt32();
						}
						catch (System.Exception ex)
						{
							System.Diagnostics.Trace.WriteLine(ex.Message);
						}
						this.WaitForMessageEvent.Set();

					} break;


				case CommonDefs.MESSAGES.GET_DEVICE_MODE:
					{
						try
						{
							this.m_DeviceType = m.WParam.ToInt32();
						}
						catch (System.Exception ex)
						{
							System.Diagnostics.Trace.WriteLine(ex.Message);
						}
						this.WaitForMessageEvent.Set();

					} break;

				#endregion
				default:
					{
					} break;

			}
			//Pass messages to system
			base.WndProc(ref m);
		}

		#endregion

		#region Private Methods

		private object GetRegistryValue(RegistryKey in_Key, string in_Value, object in_Default)
		{
			// If GetValue throws, the boxed 0 set here is returned rather than in_Default.
			object Result = 0;
			try
			{
				Result = in_Key.GetValue(in_Value);

				if (Result == null)
				{
					Result = in_Default;
				}
			}

			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
			}

			return Result;
		}
		#endregion

		#region Public Methods

		public void ReadRegistry()
		{

			RegistryKey Rk_Key=Registry.CurrentUser;
			

			Rk_Key = Rk_Key.OpenSubKey(ControlForm.REG_EPOS_MouseEmulator, false);

			if(Rk_Key!=null)
			{
				// The (int) unboxing casts need DWORD values; Step alone is stored as a string and
				// parsed.
				this.cal_CenterX=(int)this.GetRegistryValue(Rk_Key, "CenterX", 0);
				this.cal_CenterY=(int)this.GetRegistryValue(Rk_Key, "CenterY", 0);
				this.cal_Step=float.Parse((string)this.GetRegistryValue(Rk_Key, "Step", "0"));
                this.cal_Angle = (int)this.GetRegistryValue(Rk_Key, "Angle", 0);
				Rk_Key.Close();
			}

            // Computed even when the key is missing, using the previous cal_Angle; at the initial
            // angle 0 this gives sin 0 and cos 1.
            sin_Angle = (float)System.Math.Sin(Math.PI * cal_Angle / 180f);
            cos_Angle = (float)System.Math.Cos(Math.PI * cal_Angle / 180f);


			//Read Epos setting
			RegistryKey RegEpos = Registry.CurrentUser;
			RegEpos = RegEpos.OpenSubKey(ControlForm.EPOS_REG_KEY, false);
			// Defaults are restored before reading, so deleting a value from the registry returns
			// it to 210, 310 or placement 0.
			ClipsDistance = 210;
			ClipsAngleDistance = 310;
			BaseStationPlace = 0;


			if (RegEpos!=null)
			{
				BaseStationPlace = (int)this.GetRegistryValue(RegEpos, "BaseStationPlace", 0);
				ClipsDistance = Convert.ToSingle(this.GetRegistryValue(RegEpos, "ClipsDistance", 210f));
				ClipsAngleDistance = Convert.ToSingle(this.GetRegistryValue(RegEpos, "ClipsAngleDistance", 310f));

				RegEpos.Close();

			}

		}

		/// <summary>
		/// Maps a base-station point into a page space of PageWidth*10 by PageHeight*10, where *5
		/// marks the midline. Placements 0–7 put the base at positions around the page edges. The
		/// odd placements are diagonal and rotate by 45° through the factor 0.7071067 (cos 45°),
		/// offset by ClipsAngleDistance. Any other placement value leaves x and y unchanged.
		/// </summary>
		public CommonDefs.EpointStruct ConvertCoordinateBStoPage(CommonDefs.EpointStruct in_Point)
		{

            double X = in_Point.x;
            double Y = in_Point.y;

			switch (BaseStationPlace)
			{
			   case 0:
				// Example: PageWidth 210, x = -100, y = 50, ClipsDistance 210 gives X = -100 +
				// 1050 = 950 and Y = 260.
				X=in_Point.x + m_PageWidth * 5;
				Y=in_Point.y + ClipsDistance;
				break;
			case 1:
				X=m_PageWidth * 10 - 0.7071067 * (in_Point.y + ClipsAngleDistance - in_Point.x);
				Y=0.7071067 * (in_Point.y + in_Point.x + ClipsAngleDistance);
				break;

			case 2:
				X=m_PageWidth * 10 - in_Point.y - ClipsDistance;
				Y=m_PageHeight * 5 + in_Point.x;
				break;
			case 3:
				X=m_PageWidth * 10 - 0.7071067 * (in_Point.y + ClipsAngleDistance  + in_Point.x);
				Y=m_PageHeight * 10 - 0.7071067 * (in_Point.y - in_Point.x + ClipsAngleDistance );
				break;
			case 4:
				X=m_PageWidth * 5 - in_Point.x;
				Y=m_PageHeight * 10 - in_Point.y - ClipsDistance;				
				break;
			case 5:
				X=0.7071067 * (in_Point.y + ClipsAngleDistance - in_Point.x);
				Y=m_PageHeight * 10 - 0.7071067 * (in_Point.y + in_Point.x + ClipsAngleDistance );
				break;
			case 6:
				X=in_Point.y + ClipsDistance;
				Y=m_PageHeight * 5 - in_Point.x;
				break;
			case 7:
				X=0.7071067 * (in_Point.x + in_Point.y + ClipsAngleDistance);
				Y=0.7071067 * (in_Point.y - in_Point.x + ClipsAngleDistance);
                break;
            case 8:
                // Calibrated mode: moves the point to the calibration center, rotates it by
                // cal_Angle, scales it by cal_Step, and recenters it at 32767, the middle of a
                // 16-bit range.
                float X0 = in_Point.x;
                X0 -= cal_CenterX;
                float Y0 = in_Point.y;
                Y0 -= cal_CenterY;
                float RotX = X0 * cos_Angle - Y0 * sin_Angle;
                Y0 = Y0 * cos_Angle + X0 * sin_Angle;
                X0 = RotX;
                X0 *= cal_Step;
                Y0 *= cal_Step;
                X0 += 32767;
                Y0 += 32767;
                // Scales the 0–65535 range down to PageWidth*10; the same width-based factor is
                // used for Y. Example: for a point at the center with PageWidth 210, 32767 * 2100
                // / 65535 ≈ 1049.98, rounded to 1050.
                float DownSample = 10f * m_PageWidth / 65535f;
                X = (int)((X0 * DownSample) + 0.5f);
                Y = (int)((Y0 * DownSample) + 0.5f);
                break;
			}
			
			// Only x and y are replaced; all other fields of the point pass through as received.
			in_Point.x = (short)Math.Round(X);
            in_Point.y = (short)Math.Round(Y);
            


            return in_Point;
		}
		#endregion
	}
	#endregion
}
