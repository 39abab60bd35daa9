/*
 * Moves the listed tiles into folders, converts the map folder's BLP tiles to TGA and then BMP,
 * stitches the BMPs into one scaled bitmap, and saves it as a BMP plus a TGA copy.
 */
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;

namespace WOWMapCreator
{
	// Runs the whole pipeline:
	// <listing file> <root folder> <map folder> <scale> <output .bmp>
	public static class Program
	{
		public static void Main(string[] args)
		{
			WOWMapCreator creator = new WOWMapCreator();
			creator.MoveImagesToFolders(args[0], args[1]);
			string mapFolder = Path.Combine(args[1], args[2]);
			creator.ConvertBLPToTGA(Directory.GetFiles(mapFolder, "*.blp"));
			creator.ConvertTGAToBMP(Directory.GetFiles(mapFolder, "*.tga"));
			// The invariant culture makes "0.5" parse the same way in every locale.
			float scale = float.Parse(args[3], CultureInfo.InvariantCulture);
			creator.MakeMap(scale, 0, 0, 1, 1, Directory.GetFiles(mapFolder, "*.bmp")).Save(args[4], ImageFormat.Bmp);
			creator.ConvertBMPToTGA(args[4]);
		}
	}
}
