/*
 * Wraps a COM control that reads a raw file, shows an about box and raises a TPDPoint event
 * carrying seven integers. A managed handler added to TPDPoint reaches the event provider. The
 * provider looks up the control's connection point for the events interface once, wraps each
 * handler in a sink helper and registers it, keeping the returned cookie. The control then calls
 * TPDPoint on each registered sink, which forwards to its delegate. Removing a handler uses the
 * cookie to unregister the matching sink.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace TPDFilterLib
{
	[TypeLibType(TypeLibTypeFlags.FDispatchable), Guid("F4A5C4F4-EF3D-42B4-A3B5-E1CC6B4A889C"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), ComImport]
	public interface _DTPDFilterEvents
	{
		[DispId(1), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void TPDPoint(int lngX, int lngY, int lngZ, int lngType, int lngPressure, int lngExtended, int lngResolution);
	}
	[TypeLibType(TypeLibTypeFlags.FDispatchable), Guid("50E3AB87-1CCA-44CF-8F9D-DA692F9E8B25"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch), ComImport]
	public interface _DTPDFilter
	{
		[DispId(1), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		int ReadRawFile([MarshalAs(UnmanagedType.BStr)] ref string szFileName, int inrFormat);
		/// <summary>
		/// -552 is the standard OLE dispatch ID for an about box.
		/// </summary>
		[DispId(-552), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		void AboutBox();
	}
	[Guid("50E3AB87-1CCA-44CF-8F9D-DA692F9E8B25"), CoClass(typeof(TPDFilterClass)), ComImport]
	public interface TPDFilter : _DTPDFilter, _DTPDFilterEvents_Event
	{
	}
	/// <summary>
	/// The event interface list is written as a null-separated string ending in a double null.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl), Guid("E0932481-A6F2-4EDA-BB0A-0757C486AFF6"), ComSourceInterfaces("TPDFilterLib._DTPDFilterEvents\0\0"), ComImport]
	[ClassInterface(ClassInterfaceType.None)]
	public class TPDFilterClass : _DTPDFilter, TPDFilter, _DTPDFilterEvents_Event
	{
		[DispId(1), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		public virtual extern int ReadRawFile([MarshalAs(UnmanagedType.BStr)] ref string szFileName, int inrFormat);
		[DispId(-552), MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		public virtual extern void AboutBox();
		public virtual extern event _DTPDFilterEvents_TPDPointEventHandler TPDPoint;
	}
	/// <summary>
	/// ComEventInterface makes the runtime build a _DTPDFilterEvents_EventProvider over the COM
	/// object when a handler is first attached.
	/// </summary>
	[ComEventInterface(typeof(_DTPDFilterEvents), typeof(_DTPDFilterEvents_EventProvider)), TypeLibType(TypeLibTypeFlags.FHidden), ComVisible(false)]
	public interface _DTPDFilterEvents_Event
	{
		event _DTPDFilterEvents_TPDPointEventHandler TPDPoint;
	}
	internal sealed class _DTPDFilterEvents_EventProvider : _DTPDFilterEvents_Event
	{
		private IConnectionPointContainer m_ConnectionPointContainer;
		private IConnectionPoint m_ConnectionPoint;
		private ArrayList m_SinkHelpers = new ArrayList();
		public _DTPDFilterEvents_EventProvider(object pointContainer)
		{
			// Throws InvalidCastException if the object does not implement
			// IConnectionPointContainer.
			m_ConnectionPointContainer = (IConnectionPointContainer)pointContainer;
		}
		public event _DTPDFilterEvents_TPDPointEventHandler TPDPoint
		{
			add
			{
				// Locking serializes add and remove, so the connection point is looked up once and
				// the sink list is never changed concurrently.
				lock (this)
				{
					if (m_ConnectionPoint == null)
					{
						Guid iid = typeof(_DTPDFilterEvents).GUID;
						m_ConnectionPointContainer.FindConnectionPoint(ref iid, out m_ConnectionPoint);
					}
					// Each add makes its own sink, so adding one handler twice registers it twice
					// and it fires twice.
					_DTPDFilterEvents_SinkHelper sink = new _DTPDFilterEvents_SinkHelper();
					sink.m_TPDPointDelegate = value;
					// Advise writes the cookie that Unadvise later needs.
					m_ConnectionPoint.Advise(sink, out sink.m_dwCookie);
					m_SinkHelpers.Add(sink);
				}
			}
			remove
			{
				lock (this)
				{
					// Only the first sink whose delegate equals the handler is removed; an unknown
					// handler is ignored.
					foreach (_DTPDFilterEvents_SinkHelper sink in m_SinkHelpers)
					{
						if (sink.m_TPDPointDelegate == value)
						{
							m_ConnectionPoint.Unadvise(sink.m_dwCookie);
							m_SinkHelpers.Remove(sink);
							// Returning right after Remove keeps the foreach from reading the
							// changed list, which would throw.
							return;
						}
					}
				}
			}
		}
	}
	[ComVisible(false)]
	public delegate void _DTPDFilterEvents_TPDPointEventHandler(int lngX, int lngY, int lngZ, int lngType, int lngPressure, int lngExtended, int lngResolution);
	[TypeLibType(TypeLibTypeFlags.FHidden), ClassInterface(ClassInterfaceType.None)]
	public sealed class _DTPDFilterEvents_SinkHelper : _DTPDFilterEvents
	{
		public _DTPDFilterEvents_TPDPointEventHandler m_TPDPointDelegate;
		/// <summary>
		/// Zero until Advise assigns it.
		/// </summary>
		public int m_dwCookie;
		public void TPDPoint(int lngX, int lngY, int lngZ, int lngType, int lngPressure, int lngExtended, int lngResolution)
		{
			if (m_TPDPointDelegate != null)
			{
				this.m_TPDPointDelegate(lngX, lngY, lngZ, lngType, lngPressure, lngExtended, lngResolution);
			}
		}
		internal _DTPDFilterEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_TPDPointDelegate = null;
		}
	}
}
