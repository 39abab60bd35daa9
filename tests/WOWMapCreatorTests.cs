/*
 * xUnit tests that write small bitmaps into a fresh temporary folder, run one conversion or
 * stitching step on them, and check file placement, console output, image size and exact pixel
 * colours.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Xunit;

namespace WOWMapCreator.Tests
{
	public class WOWMapCreatorTests : IDisposable
	{
		private readonly WOWMapCreator creator = new WOWMapCreator();
		/// <summary>
		/// xUnit builds a new instance for each test, so every test gets its own random temporary
		/// folder, which Dispose deletes recursively.
		/// </summary>
		private readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

		public void Dispose() => Directory.Delete(dir, true);

		/// <summary>
		/// Gives each pixel of a small tile its own colour; at (2, 1) it is (160, 120, 50). The
		/// channels stay within 255 only up to x 3 and y 2.
		/// </summary>
		private static Color Distinct(int x, int y) => Color.FromArgb(x * 80, y * 120, 50);

		private string SaveBitmap(string name, int width, int height, Func<int, int, Color> pixel)
		{
			string path = Path.Combine(dir, name);
			using (var bitmap = new Bitmap(width, height))
			{
				for (int x = 0; x < width; x++)
					for (int y = 0; y < height; y++)
						bitmap.SetPixel(x, y, pixel(x, y));
				bitmap.Save(path, ImageFormat.Bmp);
			}
			return path;
		}

		private static void AssertPixels(string path, int width, int height, Func<int, int, Color> pixel)
		{
			using (var bitmap = new Bitmap(path))
			{
				Assert.Equal(new Size(width, height), bitmap.Size);
				for (int x = 0; x < width; x++)
					for (int y = 0; y < height; y++)
						Assert.Equal(pixel(x, y).ToArgb(), bitmap.GetPixel(x, y).ToArgb());
			}
		}

		[Fact]
		public void MoveImagesToFoldersMovesListedFilesAndReportsMissingOnes()
		{
			File.WriteAllText(Path.Combine(dir, "4f1c9a.blp"), "tile");
			string listing = Path.Combine(dir, "listing.txt");
			// Each entry line pairs a backslash target path with a source file name, separated by
			// a tab; the second entry names a file that does not exist.
			File.WriteAllText(listing, "dir: Land\nLand\\map30_30.blp\t4f1c9a.blp\nLand\\map31_30.blp\tmissing.blp\n");
			var output = new StringWriter();
			Console.SetOut(output);
			creator.MoveImagesToFolders(listing, dir);
			Assert.Equal("tile", File.ReadAllText(Path.Combine(dir, "Land", "map30_30.blp")));
			Assert.False(File.Exists(Path.Combine(dir, "4f1c9a.blp")));
			Assert.Contains("Couldn't find " + Path.Combine(dir, "missing.blp"), output.ToString());
		}

		[Fact]
		public void BmpToTgaAndBackKeepsSizeAndPixels()
		{
			string bmp = SaveBitmap("tile.bmp", 3, 2, Distinct);
			creator.ConvertBMPToTGA(bmp);
			// Deleting the BMP matters: ConvertTGAToBMP leaves an existing BMP alone, so without
			// this the check would see the original file.
			File.Delete(bmp);
			creator.ConvertTGAToBMP(Path.ChangeExtension(bmp, ".tga"));
			AssertPixels(bmp, 3, 2, Distinct);
		}

		[Fact]
		public void TgaToBmpKeepsAnExistingBmpWhileBmpToTgaOverwrites()
		{
			string bmp = SaveBitmap("tile.bmp", 2, 2, (x, y) => Color.Blue);
			creator.ConvertBMPToTGA(bmp);
			SaveBitmap("tile.bmp", 2, 2, (x, y) => Color.Red);
			creator.ConvertTGAToBMP(Path.ChangeExtension(bmp, ".tga"));
			AssertPixels(bmp, 2, 2, (x, y) => Color.Red);
			// The TGA still holds blue at this point, so getting red back after deleting the BMP
			// shows that ConvertBMPToTGA overwrote it.
			creator.ConvertBMPToTGA(bmp);
			File.Delete(bmp);
			creator.ConvertTGAToBMP(Path.ChangeExtension(bmp, ".tga"));
			AssertPixels(bmp, 2, 2, (x, y) => Color.Red);
		}

		[Fact]
		public void ConvertBLPToTGAConvertsAndKeepsAnExistingTga()
		{
			string first = Path.Combine(dir, "first.blp"), second = Path.Combine(dir, "second.blp");
			// tile.blp is a fixture in the working folder that decodes to the 3 by 2 Distinct
			// pattern.
			File.Copy("tile.blp", first);
			File.Copy("tile.blp", second);
			File.WriteAllText(Path.ChangeExtension(second, ".tga"), "kept");
			creator.ConvertBLPToTGA(first, second);
			creator.ConvertTGAToBMP(Path.ChangeExtension(first, ".tga"));
			AssertPixels(Path.ChangeExtension(first, ".bmp"), 3, 2, Distinct);
			Assert.Equal("kept", File.ReadAllText(Path.ChangeExtension(second, ".tga")));
		}

		private string[] Tiles() => new[]
		{
			SaveBitmap("map30_30.bmp", 256, 256, (x, y) => Color.Red),
			SaveBitmap("map31_30.bmp", 256, 256, (x, y) => Color.Lime),
			SaveBitmap("map30_31.bmp", 256, 256, (x, y) => Color.Blue),
			Path.Combine(dir, "mapnone.bmp")
		};

		[Fact]
		public void MakeMapPlacesEachTileAtItsColumnAndRow()
		{
			// At scale 0.5 the 256-pixel tiles shrink to 128, and columns 30 to 31 by rows 30 to
			// 31 give 256 by 256; (64, 64) falls in map30_30, (192, 64) in map31_30, and the
			// absent map31_31 stays black.
			using (var map = (Bitmap)creator.MakeMap(0.5f, 0, 0, 1, 1, Tiles()))
			{
				Assert.Equal(new Size(256, 256), map.Size);
				Assert.Equal(Color.Red.ToArgb(), map.GetPixel(64, 64).ToArgb());
				Assert.Equal(Color.Lime.ToArgb(), map.GetPixel(192, 64).ToArgb());
				Assert.Equal(Color.Blue.ToArgb(), map.GetPixel(64, 192).ToArgb());
				Assert.Equal(Color.Black.ToArgb(), map.GetPixel(192, 192).ToArgb());
			}
		}

		[Fact]
		public void MakeMapShiftsLeftByLeftOffsetAndGivesNullForNoFiles()
		{
			// A left offset of 1 drops column 30, leaving a single 128-wide column 31.
			using (var map = (Bitmap)creator.MakeMap(0.5f, 1, 0, 1, 1, Tiles()))
			{
				Assert.Equal(new Size(128, 256), map.Size);
				Assert.Equal(Color.Lime.ToArgb(), map.GetPixel(64, 64).ToArgb());
				Assert.Equal(Color.Black.ToArgb(), map.GetPixel(64, 192).ToArgb());
			}
			Assert.Null(creator.MakeMap(0.5f, 0, 0, 1, 1));
		}
	}
}
