/*
 * Serves as the XAML application for the setup program: the constructor routes unhandled
 * exceptions to Program.Log, and OnLaunched creates and activates MainWindow, logging whether that
 * worked.
 */
using System;
using Microsoft.UI.Xaml;
using WinRT;

namespace SnowfieldSetup
{
    [global::WinRT.WinRTExposedTypeAttribute(typeof(global::WinRT.SnowfieldSetupVtableClasses.SnowfieldSetup_AppWinRTTypeDetails))]
    [global::WinRT.WinRTRuntimeClassNameAttribute("Microsoft.UI.Xaml.IApplicationOverrides")]
    public class App : global::Microsoft.UI.Xaml.Application
    {
        private global::Microsoft.UI.Xaml.Window? _window;

        public App()
        {
            UnhandledException += (_, e) =>
            {
                Program.Log("unhandled: " + e.Exception);
                // Handled stays false, so after being logged the exception still takes its normal
                // course.
                e.Handled = false;
            };
        }

        protected override void OnLaunched(LaunchActivatedEventArgs args)
        {
            try
            {
                _window = new global::SnowfieldSetup.MainWindow();
                _window.Activate();
                Program.Log("window activated");
            }
            catch (Exception ex)
            {
                Program.Log("window failed: " + ex);
                // A bare throw keeps the original stack trace, so a launch failure is logged but
                // not hidden.
                throw;
            }
        }
    }
}
