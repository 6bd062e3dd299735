/*
 * Connects a client to the pen server's window by posting Win32 messages, and exposes requests,
 * queries and events. StartConnection creates a control form, finds the server window by class
 * name and posts a connect; the form's window handle identifies this client in every later post.
 * Requests are posted without waiting, while queries post and then wait up to 500 ms on the form's
 * wait handle before reading the answer the form holds. The server window is static and shared by
 * all instances, and any failed post clears it. Failures are recorded in ERRORCODE, and the
 * internal caller methods raise the public events.
 */
using System;

namespace DotNetSDK
{	
	/// <summary>
	/// Interface to the Epos server window
	/// and our ControlForm.
	/// </summary>
	#region Main class
	public class EposSDK
	{
		#region Private member

		/// <summary>
		/// Handle of the control form's window, sent as wParam so the server knows which client
		/// posted; it keeps its value after StopConnection.
		/// </summary>
		private IntPtr			m_ControlHandle;
		/// <summary>
		/// Static, so every instance posts to the same server window, and a failed post by one
		/// instance clears it for all of them.
		/// </summary>
		private static IntPtr	m_ServerWindow;

		/// <summary>
		/// This class only writes failure codes here, so it names the latest failure rather than
		/// the outcome of the latest call.
		/// </summary>
		private CommonDefs.ERRORS m_ERRORCODE;

		private ControlForm		m_ControlForm;

		private	static IntPtr	m_ZEROPTR;
		private static string	SERAPPNAME;

		#endregion
		
		#region Constructor

		static EposSDK()
		{
			// Zero means no server window is known until StartConnection finds one.
			m_ZEROPTR = new IntPtr(0);
			SERAPPNAME = "Epos Server Event Window";
			m_ServerWindow = m_ZEROPTR;
		}

		public EposSDK()
		{
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Initial connection with epos server
		/// </summary>
		/// <returns>Success or failure</returns>
		public bool StartConnection()
		{
			// An exception from connecting or from reading the registry is traced and turns into
			// false.
			bool Result = true;
			try
			{
				Result = eStartConnection();
				if (Result)
				{
					// The registry is read only after a successful connect; a failed start still
					// leaves the new form in place.
					m_ControlForm.ReadRegistry();
				}

			}
			catch (Exception ex)
			{

				System.Diagnostics.Trace.WriteLine(ex.Message);
				Result = false;
			}

			return Result;
		}

		/// <summary>
		/// Terminate connection with epos server
		/// </summary>
		/// <returns>Success or failure</returns>
		public bool StopConnection()
		{
			bool Result = true;

			try
			{
				// The disconnect is posted before the form is disposed, because the post needs the
				// form (ClientExists) and its handle names this client.
				Result = this.eDisconnectClient(this.m_ControlHandle);
				CloseControlWindow();

			}

			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
				this.m_ERRORCODE = CommonDefs.ERRORS.EPOS_INTERNAL_ERROR;
				Result = false;
			}
			return Result;
		}

		/// <summary>
		/// Set exclusive mode
		/// </summary>
		/// <param name="in_IsExclusive">Specfies whether to connect in Exclusive mode or not.
		/// 1 specifies to connect in Exclusive mode</param>
		/// <returns>Success or failure</returns>
		public bool SetExclusiveMode(bool in_IsExclusive)
		{

			bool Result = true;

			try
			{
				Result = this.eSetExclusiveMode(this.m_ControlHandle, in_IsExclusive);
			}

			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
				this.m_ERRORCODE = CommonDefs.ERRORS.EPOS_INTERNAL_ERROR;
			}
			return Result;
		}

		/// <summary>
		/// Getting Handle to device
		/// </summary>
		/// <param name="in_DevID">The device index</param>
		/// <returns>The handle of the device</returns>
		public int GetHWID(int in_DevID)
		{

			// -1 is returned when there is no form, when the post fails, or when no reply comes
			// within 500 ms.
			int Result = -1;

			try
			{
				Result = this.eGetHWID(this.m_ControlHandle, in_DevID);
			}

			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
				this.m_ERRORCODE = CommonDefs.ERRORS.EPOS_INTERNAL_ERROR;
			}
			return Result;
		}

		/// <summary>
		/// Pauses SDK Connection
		/// </summary>
		public bool PauseConnection()
		{

			bool Result = true;

			try
			{
				// Pause and resume post the same message, with lParam 1 to pause and 0 to resume.
				Result = this.ePauseConnection(this.m_ControlHandle, true);
			}

			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
				this.m_ERRORCODE = CommonDefs.ERRORS.EPOS_INTERNAL_ERROR;
			}
			return Result;
		}

		/// <summary>
		/// Resumes SDK Connection
		/// </summary>
		public bool ResumeConnection()
		{

			bool Result = true;

			try
			{
				Result = this.ePauseConnection(this.m_ControlHandle, false);
			}

			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
				this.m_ERRORCODE = CommonDefs.ERRORS.EPOS_INTERNAL_ERROR;
			}
			return Result;
		}

		/// <summary>
		/// Set SendMeOnly mode
		/// </summary>
		/// <param name="in_Active">Specifies whether to set the SendMeOnly mode or not.
		/// 1 specifies to set the mode in sendMeOnly mode</param>
		/// <returns>Success or failure</returns>
		public bool SendMeOnlyMode(bool in_Active)
		{

			bool Result = true;

			try
			{
				Result = eSendMeOnlyMode(this.m_ControlHandle, in_Active);
			}

			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
				this.m_ERRORCODE = CommonDefs.ERRORS.EPOS_INTERNAL_ERROR;
			}
			return Result;
		}

		/// <summary>
		/// Scan for new devices
		/// </summary>
		/// <returns>Success or failure</returns>
		public bool ScanNewDevices()
		{

			bool Result = true;

			try
			{
				Result = eScanNewDevices(this.m_ControlHandle);
			}

			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
				this.m_ERRORCODE = CommonDefs.ERRORS.EPOS_INTERNAL_ERROR;
			}
			return Result;
		}

		/// <summary>
		/// Get the number of active devices
		/// </summary>
		/// <returns>The number of active devices</returns>
		public int GetDeviceCount()
		{
			// This call has no try block, so exceptions reach the caller; on failure it returns
			// -1.
			return this.eGetDeviceCount(this.m_ControlHandle);
		}

		/// <summary>
		/// Sets the application resolution for correct device data transformation.
		/// </summary>
		/// <param name="in_Width">Page width resolution</param>
		/// <param name="in_Height">Page height resolution</param>
		public bool SetPageSize(int in_Width, int in_Height)
		{
			// Only stores the size on the form and posts nothing; false means no form exists yet.
			return (this.eSetPageSize(in_Width, in_Height));
		}

		/// <summary>
		/// Set the device mode
		/// </summary>
		/// <param name="in_Mode">EPOS_MOUSE_MODE or EPOS_PEN_MODE</param>
		/// <returns>Success or Failure</returns>
		public bool SetDeviceMode(CommonDefs.EposDevcieMode in_Mode)
		{
			bool Result = true;

			try
			{
				Result = this.eSetDeviceMode(this.m_ControlHandle, in_Mode);
			}

			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
				this.m_ERRORCODE = CommonDefs.ERRORS.EPOS_INTERNAL_ERROR;
			}
			return Result;
		}

		/// <summary>
		/// Get the device mode
		/// </summary>
		/// <returns>EPOS_MOUSE_MODE or EPOS_PEN_MODE</returns>
		public CommonDefs.EposDevcieMode GetDeviceMode()
		{
			// Mouse mode is also the result of any failure, so on its own it does not prove that
			// the server answered.
			CommonDefs.EposDevcieMode Mode = CommonDefs.EposDevcieMode.EPOS_MOUSE_MODE;

			try
			{
				Mode = this.eGetDeviceMode(this.m_ControlHandle);
			}

			catch (Exception ex)
			{
				System.Diagnostics.Trace.WriteLine(ex.Message);
				this.m_ERRORCODE = CommonDefs.ERRORS.EPOS_INTERNAL_ERROR;

			}
			return Mode;
		}

		/// <summary>
		/// Function to get string for an error
		/// </summary>
		public String GetErrorString()
		{
			return (m_ERRORCODE.ToString());
		}
		#endregion
		#region Properties

		public CommonDefs.ERRORS ERRORCODE
		{
			get { return m_ERRORCODE; }
			set { m_ERRORCODE = value; }
		}
		#endregion
		#region Private Functions

		/// <summary>
		/// Disposes any earlier form, so a repeated StartConnection leaves just one. Reading Handle
		/// creates the window on the calling thread, which must then pump messages for replies and
		/// events to be handled.
		/// </summary>
		private void CreateInternalForm()
		{
			if (this.m_ControlForm != null)
			{
				this.m_ControlForm.Dispose();
				this.m_ControlForm = null;
			}
			this.m_ControlForm = new ControlForm();
			// Back-reference from the form to this SDK instance.
			this.m_ControlForm.m_SDK = this;
			this.m_ControlHandle = this.m_ControlForm.Handle;

		}
		private bool eStartConnection()
		{
			bool Result = true;

			#region Create Control Form
			CreateInternalForm();
			#endregion
			#region Look for server window
			m_ServerWindow = m_ZEROPTR;
			// Up to ten lookups 10 ms apart, about 100 ms in all, in case the server window does
			// not exist yet.
			for (int i = 0; i < 10; i++)
			{
				m_ServerWindow = new IntPtr(CommonDefs.Win32.FindWindow(SERAPPNAME, null));
				if (m_ServerWindow.ToInt32() != 0)
				{
					break;
				}
				System.Threading.Thread.Sleep(10);
			}
			#endregion
			if (m_ServerWindow.ToInt32() == 0)
			{
				m_ERRORCODE = CommonDefs.ERRORS.EPOS_SERVER_DOES_NOT_EXISTS;
				Result = false;
			}
			else if (ClientExists())
			{
				// ClientExists is true here because the form was just created, so a found server
				// always leads to the connect post.
				Result = eConnectClient(this.m_ControlHandle);
			}
			else
			{
				Result = false;
			}

			return Result;
		}

		private bool eConnectClient(IntPtr Sender)
		{
			// PostMessage returns zero when the message could not be queued, and that is read as
			// the server being gone.
			int SendMsg = CommonDefs.Win32.PostMessage(m_ServerWindow, (int)CommonDefs.MESSAGES.EPOSMSG_CONNECT, Sender, m_ZEROPTR);

			if (SendMsg==0)
			{
				m_ERRORCODE= CommonDefs.ERRORS.EPOS_SERVER_DOES_NOT_EXISTS; 
				m_ServerWindow = m_ZEROPTR;
			}
			return SendMsg != 0;
		}

		//Tell our server that we are leaving
		private bool eDisconnectClient(IntPtr Sender)
		{

			// Without a form there is nothing to disconnect, so the result is false and the error
			// is the client-missing one.
			bool Result = this.ClientExists();

			if (Result)
			{
				int SendMsg = CommonDefs.Win32.PostMessage(m_ServerWindow, (int)CommonDefs.MESSAGES.EPOSMSG_DISCONNECT, Sender, m_ZEROPTR);

				if (SendMsg==0)
				{
					Result = false;
					m_ERRORCODE= CommonDefs.ERRORS.EPOS_SERVER_DOES_NOT_EXISTS; 
					m_ServerWindow = m_ZEROPTR;
				}
			}

			return Result;
		}

		/*Function to close control windows*/
		private void CloseControlWindow()
		{
			if (m_ControlForm != null)
			{
				m_ControlForm.Dispose();
			}
			// Cleared even when already null, so ClientExists fails for every later call until a
			// new StartConnection.
			m_ControlForm = null;

		}

		//Get the Hardware ID
		private int eGetHWID(IntPtr Sender, int in_DevID)
		{
			int Result = -1;

			if (this.ClientExists())
			{
				// The device index travels as lParam; the answer is read from the form once its
				// wait handle is signalled.
				IntPtr Msg = new IntPtr(in_DevID);

				int SendMsg = CommonDefs.Win32.PostMessage(m_ServerWindow, (int)CommonDefs.MESSAGES.EPOSMSG_GET_HW_ID, Sender, Msg);

				if (SendMsg == 0)
				{
					Result = -1;
					m_ERRORCODE = CommonDefs.ERRORS.EPOS_SERVER_DOES_NOT_EXISTS;
					m_ServerWindow = m_ZEROPTR;
				}
				else if (this.m_ControlForm.WaitForMessageEvent.WaitOne(500, false))
				{
					// Reached only when the form signalled within 500 ms; on a timeout Result
					// stays -1 and ERRORCODE becomes the timeout error.
					Result = m_ControlForm.HWID;
				}
				else
				{
					m_ERRORCODE = CommonDefs.ERRORS.EPOS_OPERATION_TIMEOUT;
				}
			}

			return Result;
		}

		private bool eSetExclusiveMode(IntPtr Sender, bool in_IsActive)
		{
			bool Result = this.ClientExists();

			if (Result)
			{

				// Flag passed as lParam: 1 turns exclusive mode on and 0 turns it off.
				IntPtr Msg = new IntPtr(0);
				if (in_IsActive)
				{
					Msg = new IntPtr(1);
				}

				int SendMsg = CommonDefs.Win32.PostMessage(m_ServerWindow, (int)CommonDefs.MESSAGES.EPOSMSG_EXCLUSIVE_MODE, Sender, Msg);

				if (SendMsg == 0)
				{
					Result = false;
					m_ERRORCODE = CommonDefs.ERRORS.EPOS_SERVER_DOES_NOT_EXISTS;
					m_ServerWindow = m_ZEROPTR;
				}
			}

			return Result;
		}

		private bool ePauseConnection(IntPtr Sender, bool Active)
		{
			bool Result = this.ClientExists();

			if (Result)
			{
				IntPtr Msg = new IntPtr(0);
				if (Active)
				{
					Msg = new IntPtr(1);
				}
				int SendMsg = CommonDefs.Win32.PostMessage(m_ServerWindow, (int)CommonDefs.MESSAGES.EPOSMSG_PAUSE, Sender, Msg);

				if (SendMsg == 0)
				{
					Result = false;
					m_ERRORCODE = CommonDefs.ERRORS.EPOS_SERVER_DOES_NOT_EXISTS;
					m_ServerWindow = m_ZEROPTR;
				}
			}
			return Result;
		}

		private bool eSendMeOnlyMode(IntPtr Sender, bool Active)
		{
			bool Result = this.ClientExists();

			if (Result)
			{
				IntPtr Msg = new IntPtr(0);
				if (Active)
				{
					Msg = new IntPtr(1);
				}

				int SendMsg = CommonDefs.Win32.PostMessage(m_ServerWindow, (int)CommonDefs.MESSAGES.EPOSMSG_SENDMEONLY, Sender, Msg);

				if (SendMsg == 0)
				{
					Result = false;
					m_ERRORCODE = CommonDefs.ERRORS.EPOS_SERVER_DOES_NOT_EXISTS;
					m_ServerWindow = m_ZEROPTR;
				}
			}

			return Result;
		}

		private bool eScanNewDevices(IntPtr Sender)
		{
			bool Result = this.ClientExists();

			if (Result)
			{
				// Only asks the server to rescan; any devices it finds are reported later through
				// OnDeviceEnum.
				int SendMsg = CommonDefs.Win32.PostMessage(m_ServerWindow, (int)CommonDefs.MESSAGES.EPOSMSG_SCAN_DEVICES, Sender, m_ZEROPTR);

				if (SendMsg == 0)
				{
					Result = false;
					m_ERRORCODE = CommonDefs.ERRORS.EPOS_SERVER_DOES_NOT_EXISTS;
					m_ServerWindow = m_ZEROPTR;
				}
			}

			return Result;
		}

		private int eGetDeviceCount(IntPtr Sender)
		{
			int Result = -1;

			if (ClientExists())
			{
				int SendMsg = CommonDefs.Win32.PostMessage(m_ServerWindow, (int)CommonDefs.MESSAGES.EPOSMSG_DEVICECOUNT, Sender, m_ZEROPTR);

				if (SendMsg > 0)
				{
					// Blocks this thread for up to 500 ms while the form's thread has to keep
					// pumping to handle the reply, which is why Program and the tests make this
					// call from a second thread.
					if (this.m_ControlForm.WaitForMessageEvent.WaitOne(500, false))
					{
						// The same wait handle serves the hardware id, count and mode queries, so
						// each instance should run only one query at a time.
						Result = m_ControlForm.DeviceCount;
					}
					else
					{
						m_ERRORCODE = CommonDefs.ERRORS.EPOS_OPERATION_TIMEOUT;
					}
				} 
				else
				{
					m_ServerWindow = m_ZEROPTR;
					m_ERRORCODE = CommonDefs.ERRORS.EPOS_SERVER_DOES_NOT_EXISTS;
				}
				
			}
			return Result;
		}

		private bool eSetPageSize(int in_Width, int in_Height)
		{

			bool Result = this.ClientExists();

			if (Result)
			{
				// Both values are stored only when a form exists, and nothing checks that they are
				// positive.
				m_ControlForm.PageHeight = in_Height;
				m_ControlForm.PageWidth = in_Width;

			}
			return Result;
		}
		/// <summary>
		/// Checks only that a control form exists, not that the server window is valid.
		/// </summary>
		private bool ClientExists()
		{
			bool Result = true;

			if (this.m_ControlForm == null)
			{
				m_ERRORCODE = CommonDefs.ERRORS.EPOS_CLIENT_DOES_NOT_EXISITS; 
				Result = false;
			}


			return Result;
		}

		private bool eSetDeviceMode(IntPtr Sender, CommonDefs.EposDevcieMode in_Mode)
		{
			bool Result = this.ClientExists();

			if (Result)
			{
				// The enum value itself is the lParam: 0 for mouse mode and 1 for pen mode.
				IntPtr Mode = new IntPtr((int)in_Mode);

				int SendMsg = CommonDefs.Win32.PostMessage(m_ServerWindow, (int)CommonDefs.MESSAGES.EPOSMSG_SET_DEVICE_MODE, Sender, Mode);

				if (SendMsg == 0)
				{
					Result = false;
					m_ERRORCODE = CommonDefs.ERRORS.EPOS_SERVER_DOES_NOT_EXISTS;
					m_ServerWindow = m_ZEROPTR;
				}
			}

			return Result;
		}

		private CommonDefs.EposDevcieMode eGetDeviceMode(IntPtr Sender)
		{
			CommonDefs.EposDevcieMode Mode = CommonDefs.EposDevcieMode.EPOS_MOUSE_MODE;

			if (this.ClientExists())
			{
				int SendMsg = CommonDefs.Win32.PostMessage(m_ServerWindow, (int)CommonDefs.MESSAGES.EPOSMSG_GET_DEVICE_MODE, Sender, m_ZEROPTR);

				if (SendMsg > 0)
				{
					if (this.m_ControlForm.WaitForMessageEvent.WaitOne(500, false))
					{
						// Read after the signal, from the value the form holds as an
						// EposDevcieMode.
						Mode = m_ControlForm.DeviceType;
					}
					else
					{
						m_ERRORCODE = CommonDefs.ERRORS.EPOS_OPERATION_TIMEOUT;
					}
				}
				else
				{
					m_ServerWindow = m_ZEROPTR;
					m_ERRORCODE = CommonDefs.ERRORS.EPOS_SERVER_DOES_NOT_EXISTS;
				}
			}
			return Mode;
		}

		#endregion

		#region Event Delegates

		/// <summary>
		/// Raised by the internal caller methods below, on whichever thread calls those methods.
		/// </summary>
		public event DeviceDisconnectDelegate OnDisconnect;
		public event DeviceArrivalDelegate OnDeviceArrival;
		public event DeviceTimeOutDelegate OnDeviceTimeOut;
		public event DeviceEnumDelegate OnDeviceEnum;
		public event SwitchToMouseMode OnSwitchToMouse;
		public event SwitchToPenMode OnSwitchToPen;
		public event GetPoint OnPointReceive;

		#endregion

		#region Event Caller Functions

		/// <summary>
		/// Each caller method invokes its event only when the event has subscribers.
		/// </summary>
		internal void PointReceive(CommonDefs.EpointStruct in_Point)
		{
			if (this.OnPointReceive != null)
			{
				this.OnPointReceive(in_Point);
			}
		}
		internal void SetPenMode(int in_BaseID)
		{
			if (this.OnSwitchToPen != null)
			{
				this.OnSwitchToPen(in_BaseID);
			}
		}
		internal void SetMouseMode(int in_BaseID)
		{
			if (this.OnSwitchToMouse != null)
			{
				this.OnSwitchToMouse(in_BaseID);
			}
		}
		internal void DevArr(int in_ID)
		{
			if (this.OnDeviceArrival != null)
			{
				this.OnDeviceArrival(in_ID);
			}
		}
		internal void DevDisconnect(int in_ID)
		{
			if (this.OnDisconnect != null)
			{
				this.OnDisconnect(in_ID);
			}
		}
		internal void DevEnum(int in_ID)
		{
			if (this.OnDeviceEnum != null)
			{
				this.OnDeviceEnum(in_ID);
			}
		}

		internal void DevTimeOut(int in_ID)
		{
			if (this.OnDeviceTimeOut != null)
			{
				this.OnDeviceTimeOut(in_ID);
			}
		}
		#endregion
	}
	#endregion
}
