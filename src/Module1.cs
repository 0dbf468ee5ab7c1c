using System;
using System.Runtime.InteropServices;

static class Module1
{
    /// <summary>
    /// Handed out by GetSelectedAction when no mapped key is checked.
    /// </summary>
    public static UInt16 Unmapped;

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

    [DllImport("user32.dll", CharSet = CharSet.Auto)]
    public static extern bool PostMessage(IntPtr hWnd, uint Msg, IntPtr wParam, IntPtr lParam);
}
