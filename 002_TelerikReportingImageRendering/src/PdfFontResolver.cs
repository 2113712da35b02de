using System;
using System.Collections.Generic;
using System.IO;
using PdfSharp.Fonts;

namespace Telerik.Reporting.ImageRendering
{
	/// <summary>
	/// Serves installed TrueType files to the PDF writer: the file named after the family, e.g.
	/// "DejaVu Sans" bold gives DejaVuSans-Bold.ttf. Like the image output, a family that is not
	/// installed falls back to DejaVu Sans; a missing bold or italic file is simulated from the
	/// regular one.
	/// </summary>
	internal class PdfFontResolver : IFontResolver
	{
		const string FontFolder = "/usr/share/fonts";
		const string FallbackFamily = "DejaVu Sans";

		Dictionary<string, string> files;

		Dictionary<string, string> Files
		{
			get
			{
				if (null == this.files)
				{
					Dictionary<string, string> found = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
					if (Directory.Exists(FontFolder))
					{
						foreach (string path in Directory.GetFiles(FontFolder, "*.ttf", SearchOption.AllDirectories))
							found[Path.GetFileNameWithoutExtension(path)] = path;
					}
					this.files = found;
				}
				return this.files;
			}
		}

		public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
		{
			FontResolverInfo info = Resolve(familyName, isBold, isItalic);
			return info ?? Resolve(FallbackFamily, isBold, isItalic);
		}

		public byte[] GetFont(string faceName)
		{
			return File.ReadAllBytes(faceName);
		}

		FontResolverInfo Resolve(string family, bool bold, bool italic)
		{
			string name = family.Replace(" ", "");
			string[] italics = { "Oblique", "Italic" };
			string path;
			if (bold || italic)
			{
				foreach (string slant in italic ? italics : new string[] { "" })
				{
					if (this.Files.TryGetValue(name + "-" + (bold ? "Bold" : "") + slant, out path))
						return new FontResolverInfo(path);
				}
			}
			if (this.Files.TryGetValue(name, out path) || this.Files.TryGetValue(name + "-Regular", out path))
				return new FontResolverInfo(path, bold, italic);
			return null;
		}
	}
}
