/*
 * Declares two kernel32 functions for platform invoke: FormatMessage, which turns a system message
 * identifier into text, and LocalFree, which releases a local memory block such as one
 * FormatMessage allocates.
 */
using System;
using System.Runtime.InteropServices;

namespace SlideConverterManaged;

/// <summary>
/// Class containing platform invoke functions.
/// </summary>
internal static class NativeMethods
{
	[DllImport("kernel32.dll")]
	internal static extern uint FormatMessage(uint dwFlags, IntPtr lpSource, uint dwMessageId, uint dwLanguageId, ref IntPtr lpBuffer, uint nSize, IntPtr pArguments);

	[DllImport("kernel32.dll")]
	internal static extern IntPtr LocalFree(IntPtr hMem);
}
