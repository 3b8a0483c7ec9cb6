/*
 * Declares a P/Invoke binding to one native export whose int result is passed back to callers
 * unchanged.
 */
using System.Runtime.InteropServices;
using WinRT;

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS;

internal static class NativeMethods
{
    /// <summary>
    /// ExactSpelling makes the runtime look up this exact export name, with no A or W suffix.
    /// </summary>
    [DllImport("Microsoft.WindowsAppRuntime.dll", EntryPoint = "WindowsAppRuntime_EnsureIsLoaded", ExactSpelling = true, CharSet = CharSet.Unicode)]
    internal static extern int WindowsAppRuntime_EnsureIsLoaded();
}
