/*
 * Declares a P/Invoke binding to GDI's GetDeviceCaps, which reads device-context capability
 * values.
 */
using System.Runtime.InteropServices;
using System;
namespace Telerik.Reporting.ImageRendering
{
    internal static class GdiNativeMethods
    {
        [DllImport("Gdi32.dll")]
        internal extern static Int32 GetDeviceCaps(IntPtr hdc, Int32 nIndex);
    }
}
