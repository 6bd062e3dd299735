/*
 * Exit codes are 0 for success, 1 for failure and 2 for wrong usage. The pen-server mode splits
 * its work across threads: the main thread owns the SDK's window and pumps it, a worker thread
 * makes the queries that wait for replies, and a shared flag ends both.
 */
using System;
using System.Resources;
using System.Threading;
using System.Windows.Forms;
using AppsResources;
using AxTPDFilterLib;
using DotNetSDK;

namespace Example
{
	/// <summary>
	/// A caller of the libraries: "Example APPLICATION" lists the languages of an application,
	/// "Example RAWFILE FORMAT" reads a raw pen file through the TPDFilter control, and
	/// "Example" with no argument follows the devices and points of the pen server.
	/// </summary>
	class Program
	{
		/// <summary>
		/// A single-threaded apartment is needed for the ActiveX control and the Windows Forms
		/// windows created here.
		/// </summary>
		[STAThread]
		static int Main(string[] args)
		{
			if (args.Length == 1)
			{
				return ListLanguages(args[0]);
			}
			if (args.Length == 2)
			{
				// int.Parse throws for a non-numeric format, and that exception leaves Main
				// unhandled.
				return ReadRawFile(args[0], int.Parse(args[1]));
			}
			if (args.Length == 0)
			{
				return FollowPenServer();
			}
			Console.Error.WriteLine("usage: Example [APPLICATION | RAWFILE FORMAT]");
			return 2;
		}

		static int FollowPenServer()
		{
			EposSDK sdk = new EposSDK();
			sdk.OnDeviceArrival += delegate(int id) { Console.WriteLine("device {0} arrived", id); };
			sdk.OnDisconnect += delegate(int id) { Console.WriteLine("device {0} removed", id); };
			sdk.OnDeviceTimeOut += delegate(int id) { Console.WriteLine("device {0} timed out", id); };
			sdk.OnDeviceEnum += delegate(int id) { Console.WriteLine("device {0} found", id); };
			sdk.OnSwitchToPen += delegate(int id) { Console.WriteLine("device {0} in pen mode", id); };
			sdk.OnSwitchToMouse += delegate(int id) { Console.WriteLine("device {0} in mouse mode", id); };
			sdk.OnPointReceive += delegate(CommonDefs.EpointStruct p)
			{
				Console.WriteLine("point x={0} y={1} z={2} p={3} type={4} base={5} terminal={6}", p.x, p.y, p.z, p.p, p.type, p.baseID, p.terminalID);
			};
			// On failure the error string gives the reason, for example the server window not
			// being found.
			if (!sdk.StartConnection())
			{
				Console.WriteLine("no connection: {0}", sdk.GetErrorString());
				return 1;
			}
			// Returns false only when there is no form, which cannot happen right after a
			// successful start.
			sdk.SetPageSize(2100, 2970);
			// The calls that wait for an answer run on another thread, while this one, which
			// made the connection's window, pumps its messages.
			bool serverGone = false;
			Thread queries = new Thread(delegate()
			{
				int count = sdk.GetDeviceCount();
				Console.WriteLine("{0} devices", count);
				for (int i = 0; i < count; i++)
				{
					Console.WriteLine("device {0}: hardware id {1}", i, sdk.GetHWID(i));
				}
				Console.WriteLine("mode {0}", sdk.GetDeviceMode());
				// Polls every 200 ms; only a failed post sets the server-gone error, so timeouts
				// alone keep the loop running.
				while (sdk.ERRORCODE != CommonDefs.ERRORS.EPOS_SERVER_DOES_NOT_EXISTS)
				{
					Thread.Sleep(200);
					sdk.GetDeviceCount();
				}
				serverGone = true;
			});
			queries.Start();
			// DoEvents handles this thread's queued window messages, and the loop ends once the
			// worker sets serverGone.
			while (!serverGone)
			{
				Application.DoEvents();
				Thread.Sleep(1);
			}
			Console.WriteLine("server gone: {0}", sdk.GetErrorString());
			sdk.StopConnection();
			return 0;
		}

		static int ListLanguages(string application)
		{
			string english = null;
			// When several entries are named English, the last one wins.
			foreach (LangType lang in new CFormDisply().getLanguagesArray(application))
			{
				Console.WriteLine("{0}\t{1}\t{2}", lang.LanguageName, lang.ResourceBaseName, lang.RightToLeft ? "right-to-left" : "left-to-right");
				if (lang.LanguageName == "English")
				{
					english = lang.ResourceBaseName;
				}
			}
			if (english == null)
			{
				Console.WriteLine("no English table for {0}", application);
				return 1;
			}
			try
			{
				// The base name must match a table embedded in CFormDisply's assembly, or
				// ResourceManager throws the exception caught below.
				Console.WriteLine("AppName: {0}", new ResourceManager(english, typeof(CFormDisply).Assembly).GetString("AppName"));
				return 0;
			}
			catch (MissingManifestResourceException ex)
			{
				Console.WriteLine(ex.Message);
				return 1;
			}
		}

		static int ReadRawFile(string fileName, int format)
		{
			using (Form form = new Form())
			{
				AxTPDFilter filter = new AxTPDFilter();
				filter.TPDPoint += delegate(object sender, _DTPDFilterEvents_TPDPointEvent e)
				{
					Console.WriteLine("x={0} y={1} z={2} type={3} pressure={4} extended={5} resolution={6}", e.lngX, e.lngY, e.lngZ, e.lngType, e.lngPressure, e.lngExtended, e.lngResolution);
				};
				try
				{
					// Adding the control to the form and creating it instantiates the ActiveX
					// control and sets its interface; without this step ReadRawFile throws
					// InvalidActiveXStateException.
					form.Controls.Add(filter);
					form.CreateControl();
					// The handler above prints any points the control raises during the read; the
					// return value is only printed and does not change the exit code.
					Console.WriteLine("ReadRawFile returned {0}", filter.ReadRawFile(ref fileName, format));
					return 0;
				}
				catch (Exception ex)
				{
					Console.WriteLine("{0}: {1}", ex.GetType().Name, ex.Message);
					return 1;
				}
			}
		}
	}
}
