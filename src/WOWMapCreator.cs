/*
 * Prepares map tiles and stitches them into one map image. A listing file drives the renaming:
 * "dir: " lines create folders under a root, and other tab-separated lines move a source file to a
 * destination. The conversion methods turn BLP files into TGA through an external program and
 * convert between TGA and BMP with FreeImage. MakeMap reads each tile's grid position from its
 * "mapCC_RR" name, sizes a canvas from the bounding box of those positions plus offsets, and draws
 * each tile into its scaled cell.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Diagnostics;
using FreeImageAPI;
using System.Drawing;

namespace WOWMapCreator
{
	public class WOWMapCreator
	{
		public void MoveImagesToFolders(string fileName, string rootFolder)
		{
			StreamReader sr = File.OpenText(fileName);
			string line;

			while ((line = sr.ReadLine()) != null)
			{
				// Backslashes become the platform separator before parsing, so listings written
				// with backslashes resolve on any system.
				line = line.Replace('\\', Path.DirectorySeparatorChar);
				if (line.StartsWith("dir: "))
				{
					// Substring(5) drops the "dir: " prefix, so "dir: Azeroth" creates
					// rootFolder/Azeroth.
					string dirName = line.Substring(5);
					Console.WriteLine("Create Dir {0}{2}{1}", rootFolder, dirName, Path.DirectorySeparatorChar);
					Directory.CreateDirectory(string.Format("{0}{2}{1}", rootFolder, dirName, Path.DirectorySeparatorChar));
					continue;
				}

				// Each move line holds the destination first, then a tab, then the source, both
				// relative to rootFolder.
				Match m = Regex.Match(line, "(?<DestFile>[^\t]+)\t(?<SrcFile>[^\t]+)");
				string srcFile = m.Groups["SrcFile"].Value;
				string destFile = m.Groups["DestFile"].Value;
				Console.WriteLine("Move {0} -> {1}", rootFolder + Path.DirectorySeparatorChar + srcFile, rootFolder + Path.DirectorySeparatorChar + destFile);

				if (File.Exists(rootFolder + Path.DirectorySeparatorChar + srcFile))
					File.Move(rootFolder + Path.DirectorySeparatorChar + srcFile, rootFolder + Path.DirectorySeparatorChar + destFile);
				else
					Console.WriteLine("Couldn't find {0}", rootFolder + Path.DirectorySeparatorChar + srcFile);
			}
			sr.Close();
		}

		public void ConvertBLPToTGA(params string[] files)
		{
			for (int i = 0; i < files.Length; i++)
			{
				string destFileName = Path.ChangeExtension(files[i], ".tga");
				// Files whose TGA already exists are skipped, so reruns only convert new files.
				if (!File.Exists(destFileName))
				{
					Process p = new Process();
					p.StartInfo.FileName = "BLP2toTGA.exe";
					p.StartInfo.Arguments = string.Format("\"{0}\"", files[i]);
					p.StartInfo.UseShellExecute = false;
					p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					p.StartInfo.RedirectStandardInput = true;
					p.StartInfo.CreateNoWindow = false;
					p.Start();
					p.StandardInput.Write(p.StandardInput.NewLine);
					p.WaitForExit();
					p.Dispose();
				}
			}
		}

		public void ConvertTGAToBMP(params string[] files)
		{
			foreach (string fileName in files)
			{
				string destFileName = Path.ChangeExtension(fileName, ".bmp");
				if (!File.Exists(destFileName))
				{
					// Each loaded handle is unloaded right after saving, so memory is not held
					// across the loop.
					uint bitmap = FreeImage.Load(FIF.FIF_TARGA, fileName, 0);
					FreeImage.Save(FIF.FIF_BMP, bitmap, destFileName, 0);
					FreeImage.Unload(bitmap);
				}
			}
		}

		public void ConvertBMPToTGA(params string[] files)
		{
			foreach (string fileName in files)
			{
				// Unlike the TGA-to-BMP direction, an existing TGA is overwritten here.
				string destFileName = Path.ChangeExtension(fileName, ".tga");
				uint bitmap = FreeImage.Load(FIF.FIF_BMP, fileName, 0);
				FreeImage.Save(FIF.FIF_TARGA, bitmap, destFileName, 0);
				FreeImage.Unload(bitmap);
			}
		}

		public Image MakeMap(float scale, int leftOffset, int topOffset, int rightOffset, int bottomOffset, params string[] files)
		{
			if (files.Length == 0)
				return null;

			//work out dimensions
			Rectangle bb = GetImageDimensions(files);
			// Offsets are in tile units: positive left and top offsets move the origin right or
			// down and shrink the box, while right and bottom offsets enlarge it.
			bb.X += leftOffset;
			bb.Y += topOffset;
			bb.Width -= leftOffset;
			bb.Height -= topOffset;
			bb.Width += rightOffset;
			bb.Height += bottomOffset;

			//assume 256x256 per tile
			int imgWidth = 256, imgHeight = 256;
			int scaledWidth = (int)(scale * imgWidth);
			int scaledHeight = (int)(scale * imgHeight);
			// Canvas pixels are scale times tile count times 256; for example, scale 0.5 and Width
			// 4 give 512.
			int actualWidth = (int)(scale * bb.Width * imgWidth);
			int actualHeight = (int)(scale * bb.Height * imgHeight);
			Image img = Image.FromFile(files[0]);
			// The first file only seeds the bitmap constructor, and Clear below overwrites its
			// pixels with black.
			Image map = new Bitmap(img, actualWidth, actualHeight);
			img.Dispose();
			Graphics gfx = Graphics.FromImage(map);
			gfx.Clear(Color.Black);

			int column, row;
			foreach (string file in files)
				if (GetFilePosition(file, out column, out row))
				{
					Image tile = Image.FromFile(file);
					// Cells are placed relative to the box origin: with Left 30 and scaledWidth
					// 128, column 32 lands at x 256.
					int destX = (column - bb.Left) * scaledWidth;
					int destY = (row - bb.Top) * scaledHeight;
					// The draw size comes from the tile's own size, not from the 256 assumption.
					gfx.DrawImage(tile, destX, destY, (int)(scale * tile.Width), (int)(scale * tile.Height));
					tile.Dispose();
				}
			gfx.Dispose();
			return map;
		}

		private Rectangle GetImageDimensions(params string[] files)
		{
			// The extremes start at opposite limits so the first parsed file sets all four;
			// map30_40 and map32_41 give Left 30, Top 40, Width 2, Height 1.
			int minX = int.MaxValue, maxX = int.MinValue;
			int minY = int.MaxValue, maxY = int.MinValue;
			int column, row;

			foreach (string file in files)
				if (GetFilePosition(file, out column, out row))
				{
					if (column < minX)
						minX = column;
					if (column > maxX)
						maxX = column;
					if (row < minY)
						minY = row;
					if (row > maxY)
						maxY = row;
				}
			return Rectangle.FromLTRB(minX, minY, maxX, maxY);
		}

		private bool GetFilePosition(string fileName, out int column, out int row)
		{
			column = 0;
			row = 0;

			// Names not starting with "map" return false silently, so callers skip them.
			if (Path.GetFileName(fileName).StartsWith("map"))
			{
				// Exactly two digits each are required, so "map29_41.bmp" yields column 29 and row
				// 41.
				Match m = Regex.Match(fileName, "map(?<Column>[0-9]{2})_(?<Row>[0-9]{2})");
				if (m.Success)
				{
					column = int.Parse(m.Groups["Column"].Value);
					row = int.Parse(m.Groups["Row"].Value);
					return true;
				}
				else
				{
					column = 0;
					row = 0;
					Console.WriteLine("Unable to parse for coordinates {0}", fileName);
					return false;
				}
			}
			return false;
		}
	}
}
