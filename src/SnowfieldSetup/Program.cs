using System;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.UI.Dispatching;
using WinRT;

namespace SnowfieldSetup
{
    /// <summary>
    /// Hand-made version of <c>Microsoft.UI.Xaml.Application.Start</c>, equal to the one that would be
    /// auto-generated during build when <c>XamlApplication</c> is also enabled. The only difference we have is
    /// that this one uses <c>SnowfieldSetup.App</c> as the generated Xaml application type.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Every run appends to this single file in the temp folder, so it grows across runs and is
        /// never cleared here.
        /// </summary>
        private static readonly string LogPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "snowfield-setup.log");

        [global::System.STAThreadAttribute]
        public static void Main(string[] args)
        {
            try
            {
                // Must precede Application.Start, since creating App and the window goes through
                // ComWrappers.
                global::WinRT.ComWrappersSupport.InitializeComWrappers();
                global::Microsoft.UI.Xaml.Application.Start((_) =>
                {
                    // Installs a dispatcher-backed context so awaits on the UI thread resume on
                    // that thread.
                    var context = new global::Microsoft.UI.Dispatching.DispatcherQueueSynchronizationContext(global::Microsoft.UI.Dispatching.DispatcherQueue.GetForCurrentThread());
                    global::System.Threading.SynchronizationContext.SetSynchronizationContext(context);
                    new global::SnowfieldSetup.App();
                });
            }
            catch (Exception ex)
            {
                // Logging is best effort: a write failure is swallowed so the original exception,
                // not an IO error, is rethrown.
                try
                {
                    System.IO.File.AppendAllText(LogPath, DateTime.Now.ToString("s") + " fatal: " + ex + Environment.NewLine);
                }
                catch (Exception)
                {
                }
                // Rethrows the original exception, so the process still ends after the log entry
                // is written.
                throw;
            }
        }

        /// <summary>
        /// Never throws; if the log file cannot be written, the message is dropped.
        /// </summary>
        internal static void Log(string message)
        {
            try
            {
                System.IO.File.AppendAllText(LogPath, DateTime.Now.ToString("s") + " " + message + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }
    }
}
