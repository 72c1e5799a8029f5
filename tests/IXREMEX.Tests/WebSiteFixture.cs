/*
 * Runs the shell script to start the site when port 8080 is closed, and stops it on disposal only
 * if this fixture's start call succeeded.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace IXREMEX.Tests
{
    /// <summary>
    /// Starts the web client with scripts/web.sh (unless something already listens on 127.0.0.1:8080) and stops it after.
    /// </summary>
    public class WebSiteFixture : IDisposable
    {
        private readonly bool _started;

        public WebSiteFixture()
        {
            if (!ManagementServiceFixture.PortOpen(8080))
            {
                // Stays false if the port was already open or the script exits nonzero, so Dispose
                // leaves servers it didn't start running.
                _started = WebScript("start") == 0;
            }
        }

        private static int WebScript(string command)
        {
            // Four levels above the test output folder; scripts/web.sh is resolved from there.
            var root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../.."));
            using (var process = Process.Start(new ProcessStartInfo("bash", "scripts/web.sh " + command) { WorkingDirectory = root, UseShellExecute = false }))
            {
                // Blocks until the script finishes so its exit code can be read.
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        public void Dispose()
        {
            if (_started)
            {
                WebScript("stop");
            }
        }
    }
}
