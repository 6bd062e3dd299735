/*
 * Declares a COM interface whose single method takes a string and returns a string, both passed as
 * BSTRs, and a class that binds it to a creatable COM object. The methods have no managed body, so
 * every call goes through COM to the registered object.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TPDFilterLib
{
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual), Guid("C7B2436B-2F6A-44BE-A50E-14C2C15ECB54"), ComImport]
	public interface IUSBDriverInfo
	{
		[MethodImpl(MethodImplOptions.InternalCall), DispId(1)]
		[return: MarshalAs(UnmanagedType.BStr)]
		string GetDriveLetterByHW_ID([In, MarshalAs(UnmanagedType.BStr)] string strInput);
	}
	/// <summary>
	/// Because of CoClass, writing new USBDriverInfo() in C# creates a USBDriverInfoClass, whose
	/// own Guid is the class ID used for activation.
	/// </summary>
	[Guid("C7B2436B-2F6A-44BE-A50E-14C2C15ECB54"), CoClass(typeof(USBDriverInfoClass)), ComImport]
	public interface USBDriverInfo : IUSBDriverInfo
	{
	}
	[TypeLibType(TypeLibTypeFlags.FCanCreate), Guid("2E90EB88-7A8C-4E4E-9EA7-306A5A5E5BDE"), ComImport]
	[ClassInterface(ClassInterfaceType.None)]
	public class USBDriverInfoClass : IUSBDriverInfo, USBDriverInfo
	{
		[DispId(1), MethodImpl(MethodImplOptions.InternalCall)]
		[return: MarshalAs(UnmanagedType.BStr)]
		public virtual extern string GetDriveLetterByHW_ID([In, MarshalAs(UnmanagedType.BStr)] string strInput);
	}
}
