using System;

namespace Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS
{
    /// <summary>
    /// Class containing ModuleInitializer method
    /// </summary>
    internal class AutoInitialize
    {
        /// <summary>
        /// Accessing the AppContext.BaseDirectory Property triggers GetCurrentApplicationDir() to set MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY
        /// </summary>
#pragma warning disable CS1591 // Disable warning for missing XML comment for publicly visible type or member
        internal static void AccessWindowsAppSDK()
        {
            // Set the environment variable used by WindowsAppRuntime_EnsureIsLoaded().
            Environment.SetEnvironmentVariable("MICROSOFT_WINDOWSAPPRUNTIME_BASE_DIRECTORY", AppContext.BaseDirectory);

            // Ensure the Windows App SDK runtime DLL is loaded from the base directory. A failure
            // HRESULT is thrown here, so the app stops with its cause instead of failing later.
            global::System.Runtime.InteropServices.Marshal.ThrowExceptionForHR(
                Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS.NativeMethods.WindowsAppRuntime_EnsureIsLoaded());
        }
#pragma warning restore CS1591
    }
}
