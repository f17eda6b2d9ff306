/*
 * Copies a struct's marshalled bytes to and from a byte array through a temporary unmanaged buffer
 * sized by Marshal.SizeOf.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

public class NetUtils {
	public static byte[] StructureToByteArray(object obj)
	{
		int len = Marshal.SizeOf(obj);

		byte[] arr = new byte[len];

		IntPtr ptr = Marshal.AllocHGlobal(len);

		Marshal.StructureToPtr(obj, ptr, false);

		Marshal.Copy(ptr, arr, 0, len);

		Marshal.FreeHGlobal(ptr);

		return arr;
	}

	public static void ByteArrayToStructure(byte[] bytearray, ref object obj)
	{
		int len = Marshal.SizeOf(obj);

		IntPtr ptr = Marshal.AllocHGlobal(len);

		// bytearray must hold at least SizeOf(obj) bytes; obj is replaced by a new boxed instance
		// of the same type.
		Marshal.Copy(bytearray,0,ptr,len);

		obj = Marshal.PtrToStructure(ptr,obj.GetType());

		// free the allocated memory
		Marshal.FreeHGlobal(ptr);
	}
}
