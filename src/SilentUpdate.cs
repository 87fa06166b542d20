using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;

namespace AlviVo
{
    /// <summary>Installs the embedded update without the installer's own UI. No WPF here, so
    /// that the tests compile it on any platform.</summary>
    public static class SilentUpdate
    {
        /// <summary>Runs the update and returns the path of the app to relaunch.</summary>
        public static string Run(string[] args, IProgress<(int Percent, string Status, bool Working)> progress,
            bool english)
        {
            string Localized(string de, string en) { return english ? en : de; }
            // The running app passes its own exe, so the updated one can be relaunched.
            string application = args
                .Where(arg => arg.StartsWith("--app=", StringComparison.Ordinal))
                .Select(arg => arg.Substring("--app=".Length))
                .FirstOrDefault();
            if (string.IsNullOrEmpty(application))
                throw new ArgumentException("Missing --app=<path> of the app to relaunch.");
            progress.Report((10, Localized("Installationsdatei wird entpackt.", "Unpacking the installer."), true));
            string setup = WriteInstaller();
            progress.Report((55, Localized("Programmdateien werden installiert.", "Installing program files."), true));
            // Through the shell, so that an installer that needs elevation can ask for it.
            var start = new ProcessStartInfo(setup, "/VERYSILENT /SUPPRESSMSGBOXES /NORESTART")
            {
                UseShellExecute = true
            };
            using (var installer = Process.Start(start)
                ?? throw new InvalidOperationException("Installer start failed."))
            {
                installer.WaitForExit();
                if (installer.ExitCode != 0)
                    throw new InvalidOperationException("Installer exited with code " + installer.ExitCode + ".");
            }
            if (!File.Exists(application))
                throw new FileNotFoundException("App missing after the install.", application);
            return application;
        }

        /// <summary>Writes the embedded installer to a new folder under the temp path and
        /// returns its path.</summary>
        public static string WriteInstaller()
        {
            using (Stream embedded = Assembly.GetExecutingAssembly()
                .GetManifestResourceStream("AlviVo.Payload.Setup.exe"))
            {
                if (embedded == null)
                    throw new InvalidOperationException("Embedded Windows installer payload missing.");
                // A folder of its own, so that an installer still running from an earlier try
                // does not block the write.
                string setup = Path.Combine(Directory.CreateTempSubdirectory("AlviVo-").FullName, "Setup.exe");
                using (var file = File.Create(setup))
                    embedded.CopyTo(file);
                return setup;
            }
        }
    }
}
