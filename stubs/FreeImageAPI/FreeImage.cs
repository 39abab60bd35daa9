// Stand-in for the FreeImage .NET wrapper, with only the members that WOWMapCreator calls. It hands
// on to the real FreeImage from Debian's libfreeimage3. A native pointer does not fit in a uint on
// a 64-bit machine, so Load keeps each pointer in a list and returns its index as the handle.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace FreeImageAPI
{
	public enum FIF
	{
		FIF_BMP = 0,
		FIF_TARGA = 17
	}

	public static class FreeImage
	{
		private const string Library = "libfreeimage.so.3";
		private static readonly List<IntPtr> bitmaps = new List<IntPtr>();

		[DllImport(Library)]
		private static extern IntPtr FreeImage_Load(FIF fif, string filename, int flags);

		[DllImport(Library)]
		private static extern bool FreeImage_Save(FIF fif, IntPtr dib, string filename, int flags);

		[DllImport(Library)]
		private static extern void FreeImage_Unload(IntPtr dib);

		public static uint Load(FIF fif, string filename, int flags)
		{
			bitmaps.Add(FreeImage_Load(fif, filename, flags));
			return (uint)(bitmaps.Count - 1);
		}

		public static bool Save(FIF fif, uint dib, string filename, int flags)
		{
			return FreeImage_Save(fif, bitmaps[(int)dib], filename, flags);
		}

		public static void Unload(uint dib)
		{
			FreeImage_Unload(bitmaps[(int)dib]);
			bitmaps[(int)dib] = IntPtr.Zero;
		}
	}
}
