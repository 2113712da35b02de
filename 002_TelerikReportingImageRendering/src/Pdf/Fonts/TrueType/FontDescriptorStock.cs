using System;
using System.Collections.Generic;
using Telerik.Reporting.ImageRendering.Pdf.Drawing;

namespace Telerik.Reporting.ImageRendering.Pdf.Fonts.TrueType
{
	/// <summary>
	/// Storage of the True Type font programs of the system.
	/// </summary>
	internal sealed class FontDescriptorStock
	{
		/// <summary>
		/// Keyed by FontDescriptorInfo, so lookups depend on that type's Equals and GetHashCode.
		/// </summary>
		private Dictionary<FontDescriptorInfo, TrueTypeDescriptor> hash;

		/// <summary>
		/// Initializes a new instance of the <see cref="FontDescriptorStock"/> class.
		/// </summary>
		private FontDescriptorStock()
		{
			this.hash = new Dictionary<FontDescriptorInfo, TrueTypeDescriptor>();
		}

		/// <summary>
		/// Gets the TrueType descriptor of the font.
		/// </summary>
		/// <param name="font">The font.</param>
		/// <returns>TrueType descriptor object.</returns>
		public TrueTypeDescriptor GetDescriptor(PdfFont font)
		{
            if (font == null)
            {
                throw new ArgumentNullException("font");
            }

			FontDescriptorInfo info = new FontDescriptorInfo(font);

			TrueTypeDescriptor descriptor = null;
			// Each key builds its TrueTypeDescriptor once; later calls with an equal font get the
			// same object.
			if (this.hash.ContainsKey(info))
			{
				descriptor = this.hash[info];
			}
			else
			{
				descriptor = new TrueTypeDescriptor(font);
				this.hash.Add(info, descriptor);
			}
			
			return descriptor;
		}

		// Singleton
		private class Nested
		{
            /// <summary>
            /// The nested class's static initializer creates the instance on first access to
            /// Instance.
            /// </summary>
            internal static readonly FontDescriptorStock instance = new FontDescriptorStock();
		}

		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <value>The instance.</value>
		public static FontDescriptorStock Instance
		{
			get
			{
                return Nested.instance;
			}
		}
	}
}
