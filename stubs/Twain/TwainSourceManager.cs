// Stand-in for a TWAIN scanner source manager: each image file in a folder is a source that yields that page.
using System;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Twain
{
	public class TwainSourceManager
	{
		static readonly string[] Extensions = { ".png", ".bmp", ".jpg", ".jpeg", ".tif", ".tiff", ".gif" };
		readonly string folder;

		public TwainSourceManager(string sourceFolder) { folder = sourceFolder; }

		public string[] GetSourceNames()
		{
			if (!Directory.Exists(folder)) return new string[0];
			return Directory.GetFiles(folder)
				.Where(f => Extensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
				.Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
		}

		public int GetState(string sourceName)
		{
			if (!Directory.Exists(folder)) return 1;
			return sourceName != null && File.Exists(Path.Combine(folder, sourceName)) ? 3 : 2;
		}

		public Bitmap Acquire(string sourceName)
		{
			if (GetState(sourceName) != 3) throw new InvalidOperationException("No TWAIN source: " + sourceName);
			using (var ms = new MemoryStream(File.ReadAllBytes(Path.Combine(folder, sourceName))))
			using (var img = Image.FromStream(ms))
			{
				var bmp = new Bitmap(img);
				bmp.SetResolution(img.HorizontalResolution, img.VerticalResolution);
				return bmp;
			}
		}
	}
}
