/*
 * Tests the ActiveX wrapper for the TPD filter control and its COM event wiring. One test calls
 * the wrapper's event multicaster directly and checks that the control's TPDPoint handlers get the
 * control as sender and all seven values. Another checks that methods on a control that was never
 * created throw InvalidActiveXStateException. The third builds the interface's event provider over
 * a fake connection point and checks that adding or removing handlers advises and unadvises the
 * matching sinks.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using AxTPDFilterLib;
using TPDFilterLib;
using Xunit;

namespace Tests
{
	public class TPDFilterTests
	{
		[Fact]
		public void SinkPointReachesTheControlsHandlers()
		{
			AxTPDFilter control = new AxTPDFilter();
			object sender = null;
			_DTPDFilterEvents_TPDPointEvent point = null;
			control.TPDPoint += (s, e) => { sender = s; point = e; };
			// The multicaster raises the control's own TPDPoint event, so the sender seen by the
			// handler must be the control itself.
			new AxTPDFilterEventMulticaster(control).TPDPoint(1, 2, 3, 4, 5, 6, 7);
			Assert.Same(control, sender);
			Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, new[] { point.lngX, point.lngY, point.lngZ, point.lngType, point.lngPressure, point.lngExtended, point.lngResolution });
		}

		[Fact]
		public void CallsBeforeTheControlExistsRaiseInvalidActiveXState()
		{
			AxTPDFilter control = new AxTPDFilter();
			string file = "pen.raw";
			// The control is never sited or given a handle, so no underlying ActiveX instance
			// exists when these calls are made.
			Assert.Throws<AxHost.InvalidActiveXStateException>(() => control.ReadRawFile(ref file, 1));
			Assert.Throws<AxHost.InvalidActiveXStateException>(() => control.AboutBox());
		}

		[Fact]
		public void EventProviderAdvisesOneSinkPerHandlerAndUnadvisesItsOwn()
		{
			ConnectionPoint point = new ConnectionPoint();
			// The provider type comes from the event interface's ComEventInterfaceAttribute, and
			// it is built with the container as its constructor argument.
			Type provider = ((ComEventInterfaceAttribute)typeof(_DTPDFilterEvents_Event).GetCustomAttributes(typeof(ComEventInterfaceAttribute), false)[0]).EventProvider;
			_DTPDFilterEvents_Event events = (_DTPDFilterEvents_Event)Activator.CreateInstance(provider, point);
			List<int> received = new List<int>();
			TPDFilterLib._DTPDFilterEvents_TPDPointEventHandler first = (x, y, z, type, pressure, extended, resolution) => received.Add(x);
			events.TPDPoint += first;
			events.TPDPoint += (x, y, z, type, pressure, extended, resolution) => received.Add(-x);
			// Adding a handler makes the provider ask the container for the connection point keyed
			// by the source interface's GUID.
			Assert.Equal(typeof(_DTPDFilterEvents).GUID, point.Asked);
			events.TPDPoint -= first;
			// After the first handler is removed, only the second handler's sink stays advised, so
			// invoking every remaining sink should record just -5.
			foreach (_DTPDFilterEvents sink in point.Sinks.Values)
			{
				sink.TPDPoint(5, 0, 0, 0, 0, 0, 0);
			}
			Assert.Equal(new[] { -5 }, received);
		}

		/// <summary>
		/// Acts as both the container and its single connection point, because FindConnectionPoint
		/// returns itself.
		/// </summary>
		class ConnectionPoint : IConnectionPointContainer, IConnectionPoint
		{
			public Guid Asked;
			public Dictionary<int, object> Sinks = new Dictionary<int, object>();
			/// <summary>
			/// Cookies start at 7, so the two advised sinks get cookies 7 and 8.
			/// </summary>
			private int m_Next = 7;

			public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP) { Asked = riid; ppCP = this; }
			public void Advise(object pUnkSink, out int pdwCookie) { pdwCookie = m_Next++; Sinks.Add(pdwCookie, pUnkSink); }
			/// <summary>
			/// Removing an unknown cookie fails the test, which catches an unadvise of a sink that
			/// was never advised.
			/// </summary>
			public void Unadvise(int dwCookie) { Assert.True(Sinks.Remove(dwCookie)); }
			/// <summary>
			/// The test never calls these members, so they throw.
			/// </summary>
			public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) { throw new NotSupportedException(); }
			public void GetConnectionInterface(out Guid pIID) { throw new NotSupportedException(); }
			public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { throw new NotSupportedException(); }
			public void EnumConnections(out IEnumConnections ppEnum) { throw new NotSupportedException(); }
		}
	}
}
