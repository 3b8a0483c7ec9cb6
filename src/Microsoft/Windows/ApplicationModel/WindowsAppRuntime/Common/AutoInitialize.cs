using System.Runtime.CompilerServices;

namespace Microsoft.Windows.ApplicationModel.WindowsAppRuntime.Common
{
    /// <summary>
    /// Class containing ModuleInitializer method
    /// </summary>
    internal class AutoInitialize
    {
        /// <summary>
        /// Initializes the Windows App SDK when the module is loaded.
        /// </summary>
        [ModuleInitializer]
        internal static void InitializeWindowsAppSDK()
        {
            // Runs as the module loads, before Main, so the runtime DLL is already loaded when
            // Main calls into WinRT.
            Microsoft.Windows.Foundation.UndockedRegFreeWinRTCS.AutoInitialize.AccessWindowsAppSDK();
        }
    }
}
