/*
 * Runs EposSDK against a separate server process that each test starts and drives with lines
 * written to its standard input, then compares the events each client records as strings. Tests
 * run one at a time because they share the server window class and the registry keys; Dispose
 * kills the server and deletes both keys. Waiting queries go through Call, which runs them on a
 * new thread while this one pumps, and PumpUntil fails the test after five seconds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DotNetSDK;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>
	/// EposSDK against the stand-in pen server (stubs/penserver), fed line by line by each test.
	/// This thread made the connection's window and pumps it; calls that wait for an answer run on
	/// another thread, as under Mono WaitOne does not pump.
	/// </summary>
	public class EposSDKTests : IDisposable
	{
		private Process m_Server;

		/// <summary>
		/// Reads a private static field by reflection, so the tests use the same server class name
		/// and registry key names as the SDK and its form.
		/// </summary>
		private static object Private(Type type, string name)
		{
			return type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		}

		private static readonly string ServerClass = (string)Private(typeof(EposSDK), "SERAPPNAME");
		private static readonly Type Form = typeof(EposSDK).Assembly.GetType("DotNetSDK.ControlForm");

		private static void PumpUntil(Func<bool> done)
		{
			DateTime until = DateTime.Now.AddSeconds(5);
			// Pumps this thread's messages while waiting, so replies and events for its windows
			// get handled.
			while (!done() && DateTime.Now < until)
			{
				Application.DoEvents();
				Thread.Sleep(1);
			}
			Assert.True(done());
		}

		private static T Call<T>(Func<T> call)
		{
			T result = default(T);
			bool finished = false;
			// The worker thread writes the result, and it is read once finished is seen as true.
			new Thread(() => { result = call(); finished = true; }).Start();
			PumpUntil(() => finished);
			return result;
		}

		private void StartServer()
		{
			ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/penserver"));
			start.UseShellExecute = false;
			start.RedirectStandardInput = true;
			m_Server = Process.Start(start);
			// Waits until the server window exists, because StartConnection gives up after about
			// 100 ms.
			PumpUntil(() => CommonDefs.Win32.FindWindow(ServerClass, null) != 0);
		}

		private void Play(params string[] lines)
		{
			foreach (string line in lines)
			{
				m_Server.StandardInput.WriteLine(line);
			}
			m_Server.StandardInput.Flush();
		}

		/// <summary>
		/// Each event becomes one string, such as "arrival 1", or "point" followed by x, y, z, p,
		/// type, base and terminal id.
		/// </summary>
		private static EposSDK Connect(List<string> events)
		{
			EposSDK sdk = new EposSDK();
			sdk.OnDeviceArrival += id => events.Add("arrival " + id);
			sdk.OnDisconnect += id => events.Add("removal " + id);
			sdk.OnDeviceTimeOut += id => events.Add("timeout " + id);
			sdk.OnDeviceEnum += id => events.Add("enum " + id);
			sdk.OnSwitchToPen += id => events.Add("pen " + id);
			sdk.OnSwitchToMouse += id => events.Add("mouse " + id);
			sdk.OnPointReceive += p => events.Add(string.Join(" ", "point", p.x, p.y, p.z, p.p, p.type, p.baseID, p.terminalID));
			Assert.True(sdk.StartConnection());
			return sdk;
		}

		private static RegistryKey Settings(string constant)
		{
			// Creates the key under the current user if it is missing.
			return Registry.CurrentUser.CreateSubKey((string)Private(Form, constant));
		}

		public void Dispose()
		{
			if (m_Server != null && !m_Server.HasExited)
			{
				m_Server.Kill();
			}
			// Passing false means a missing key is not an error.
			Registry.CurrentUser.DeleteSubKeyTree((string)Private(Form, "EPOS_REG_KEY"), false);
			Registry.CurrentUser.DeleteSubKeyTree((string)Private(Form, "REG_EPOS_MouseEmulator"), false);
		}

		[Fact]
		public void DevicesAndPointsReachTheEventsConvertedToThePage()
		{
			StartServer();
			List<string> events = new List<string>();
			EposSDK sdk = Connect(events);
			// Each script line is one server notification; the arrival yields both an arrival
			// event and a point event, so three events are expected.
			Play("arrive 1 4660", "point 1 2 1 100 200 3 400");
			PumpUntil(() => events.Count == 3);
			// After this, the next point is expected as 10450 410 rather than passing through raw,
			// as 100 200 did before the page size was set.
			Assert.True(sdk.SetPageSize(2100, 2970));
			Play("point 1 2 1 -50 200 3 400", "timeout 1");
			PumpUntil(() => events.Count == 6);
			Assert.Equal(new[] { "arrival 1", "point 0 0 0 0 101 1 0", "point 100 200 3 400 1 1 2",
				"point 10450 410 3 400 1 1 2", "timeout 1", "point 10450 410 3 400 104 1 2" }, events);
		}

		[Fact]
		public void PageConversionFollowsTheRegistryAndItsUpdates()
		{
			// Written before the server starts and before Connect, because StartConnection reads
			// the registry only after connecting.
			using (RegistryKey chipset = Settings("EPOS_REG_KEY"))
			{
				chipset.SetValue("BaseStationPlace", 2);
				chipset.SetValue("ClipsDistance", 100);
				chipset.SetValue("ClipsAngleDistance", 200);
			}
			StartServer();
			List<string> events = new List<string>();
			EposSDK sdk = Connect(events);
			sdk.SetPageSize(1000, 2000);
			Play("point 1 0 1 10 20 0 0");
			PumpUntil(() => events.Count == 1);
			using (RegistryKey chipset = Settings("EPOS_REG_KEY"))
			{
				chipset.SetValue("BaseStationPlace", 7);
			}
			// A registry change shows up only after a regupdate line has been played ahead of the
			// next point.
			Play("regupdate", "point 1 0 1 10 20 0 0");
			PumpUntil(() => events.Count == 2);
			using (RegistryKey calibration = Settings("REG_EPOS_MouseEmulator"))
			{
				calibration.SetValue("CenterX", 100);
				calibration.SetValue("CenterY", 200);
				calibration.SetValue("Step", "2");
				calibration.SetValue("Angle", 90);
			}
			using (RegistryKey chipset = Settings("EPOS_REG_KEY"))
			{
				chipset.SetValue("BaseStationPlace", 8);
			}
			Play("regupdate", "point 1 0 1 110 230 0 0");
			PumpUntil(() => events.Count == 3);
			Assert.Equal(new[] { "point 9880 10010 0 0 1 1 0", "point 163 148 0 0 1 1 0", "point 4991 5003 0 0 1 1 0" }, events);
		}

		[Fact]
		public void DeviceQueriesModesAndPointRouting()
		{
			StartServer();
			List<string> events = new List<string>(), others = new List<string>();
			// Two clients on one server show which of them receives points under the pause and
			// send-me-only modes.
			EposSDK sdk = Connect(events), other = Connect(others);
			Call(other.GetDeviceCount);
			Play("arrive 1 4660", "arrive 2 4661");
			PumpUntil(() => events.Count == 4 && others.Count == 4);
			events.Clear();
			others.Clear();
			Assert.Equal(2, Call(sdk.GetDeviceCount));
			Assert.Equal(4661, Call(() => sdk.GetHWID(1)));
			Assert.Equal(CommonDefs.EposDevcieMode.EPOS_MOUSE_MODE, Call(sdk.GetDeviceMode));
			Assert.True(sdk.SetDeviceMode(CommonDefs.EposDevcieMode.EPOS_PEN_MODE));
			Assert.Equal(CommonDefs.EposDevcieMode.EPOS_PEN_MODE, Call(sdk.GetDeviceMode));
			Assert.True(sdk.ScanNewDevices());
			PumpUntil(() => events.Count == 6);
			// The mode switch reaches both clients, while the scan's enumeration events and points
			// reach only the client that asked.
			Assert.Equal(new[] { "pen 1", "pen 2", "enum 1", "point 0 0 0 0 103 1 0", "enum 2", "point 0 0 0 0 103 2 0" }, events);
			Assert.Equal(new[] { "pen 1", "pen 2" }, others);
			events.Clear();
			others.Clear();

			Assert.True(sdk.PauseConnection());
			// Each mode change is followed by a waiting query before the next point is played.
			Call(sdk.GetDeviceCount);
			Play("point 1 0 1 1 1 0 0");
			PumpUntil(() => others.Count == 1);
			Assert.True(sdk.ResumeConnection());
			Assert.True(sdk.SendMeOnlyMode(true));
			Call(sdk.GetDeviceCount);
			Play("point 1 0 1 2 2 0 0");
			PumpUntil(() => events.Count == 1);
			Assert.True(sdk.SendMeOnlyMode(false));
			Call(sdk.GetDeviceCount);
			Play("point 1 0 1 3 3 0 0");
			PumpUntil(() => events.Count == 2 && others.Count == 2);
			// While paused, only the other client got point 1; in send-me-only mode only this
			// client got point 2; afterwards both got point 3.
			Assert.Equal(new[] { "point 2 2 0 0 1 1 0", "point 3 3 0 0 1 1 0" }, events);
			Assert.Equal(new[] { "point 1 1 0 0 1 1 0", "point 3 3 0 0 1 1 0" }, others);
		}

		[Fact]
		public void ErrorsNameWhatWentWrong()
		{
			// Before StartConnection there is no form, so the query fails at once with the
			// client-missing error.
			EposSDK unconnected = new EposSDK();
			Assert.Equal("EPOS_NO_ERROR", unconnected.GetErrorString());
			Assert.Equal(-1, unconnected.GetDeviceCount());
			Assert.Equal("EPOS_CLIENT_DOES_NOT_EXISITS", unconnected.GetErrorString());

			EposSDK alone = new EposSDK();
			Assert.False(alone.StartConnection());
			Assert.Equal("EPOS_SERVER_DOES_NOT_EXISTS", alone.GetErrorString());
			// The form created by the failed start still exists, so the query is posted and waits
			// its full 500 ms, ending in a timeout.
			Assert.Equal(-1, Call(alone.GetDeviceCount));
			Assert.Equal("EPOS_OPERATION_TIMEOUT", alone.GetErrorString());

			StartServer();
			EposSDK sdk = Connect(new List<string>());
			Assert.Equal(0, Call(sdk.GetDeviceCount));
			// Closing standard input makes the server exit; the next post then fails and reports
			// the server as missing.
			m_Server.StandardInput.Close();
			m_Server.WaitForExit();
			Assert.False(sdk.ScanNewDevices());
			Assert.Equal("EPOS_SERVER_DOES_NOT_EXISTS", sdk.GetErrorString());
		}
	}
}
