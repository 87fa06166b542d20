/*
 * Picks one of three startup modes from command-line switches: a release smoke test, a headless
 * silent update, or the normal interactive window. The smoke test checks the embedded installer
 * resource and lays out each installer window in both themes, reporting the result only through
 * the exit code. The silent path resolves language and theme, shows an UpdateProgressWindow, runs
 * SilentUpdate.Run off the UI thread, and launches the path it returns. Both special modes end
 * only through explicit Shutdown calls.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;

namespace AlviVo
{
    public partial class App : System.Windows.Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // The smoke-test switch is checked first, so it wins if both special switches are
            // passed.
            if (Array.IndexOf(e.Args, "--setup-smoke-test") >= 0)
            {
                // Release smoke test: verify the embedded Windows installer is
                // present and intact, then prove every installer window measures
                // and arranges.
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                try
                {
                    if (!Environment.Is64BitProcess)
                        throw new InvalidOperationException("Installer must run as 64-bit.");
                    using (Stream embedded = Assembly.GetExecutingAssembly()
                        .GetManifestResourceStream("AlviVo.Payload.Setup.exe"))
                    {
                        // The || chain short-circuits left to right, so the first ReadByte reads
                        // byte 0 and the second reads byte 1. A missing resource, one under 60 MiB
                        // (62,914,560 bytes), or one not starting with 0x4D 0x5A fails.
                        if (embedded == null || embedded.Length < 60L * 1024 * 1024
                            || embedded.ReadByte() != 0x4D || embedded.ReadByte() != 0x5A)
                            throw new InvalidOperationException("Embedded Windows installer payload missing or corrupt.");
                    }
                    new MainWindow().Close();
                    foreach (bool dark in new[] { false, true })
                    {
                        var progress = new UpdateProgressWindow(false, dark);
                        var content = (FrameworkElement)progress.Content;
                        // Measuring at the window's width with unlimited height, then arranging at
                        // the desired size, forces layout without showing the window.
                        content.Measure(new Size(progress.Width, double.PositiveInfinity));
                        content.Arrange(new Rect(content.DesiredSize));
                        progress.Update(55, "Programmdateien werden installiert.", true);
                        progress.Update(100, "Installation abgeschlossen.", false);
                        progress.Finish();
                    }
                    // Any exception in the checks above lands in the catch and turns the exit code
                    // into 1.
                    Shutdown(0);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("AlviVo startup smoke test: " + ex);
                    Shutdown(1);
                }
                return;
            }
            if (Array.IndexOf(e.Args, "--silent-update") >= 0)
            {
                ShutdownMode = ShutdownMode.OnExplicitShutdown;
                RunSilent(e.Args);
                return;
            }
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        /// <summary>
        /// Returns the language ("de"/"en") or theme ("light"/"dark") from the
        /// UI's startup-theme file, or null.
        /// </summary>
        private static string ReadPreference(string name, string allowed)
        {
            try
            {
                string file = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                    "NORNETRA Finance Control Pro Demo", "ui-startup-theme.json");
                var info = new FileInfo(file);
                // A missing file or one over 4096 bytes gives null, as does an IO or access error
                // below.
                if (!info.Exists || info.Length > 4096)
                    return null;
                // name and allowed go into the pattern unescaped, so allowed acts as a regex
                // alternation. With "language" and "de|en", text containing "language": "en"
                // returns "en".
                var match = Regex.Match(
                    File.ReadAllText(file),
                    "\"" + name + "\"\\s*:\\s*\"(" + allowed + ")\"");
                return match.Success ? match.Groups[1].Value : null;
            }
            catch (IOException) { return null; }
            catch (UnauthorizedAccessException) { return null; }
        }

        /// <summary>Headless update with a progress window, then relaunch.</summary>
        private async void RunSilent(string[] args)
        {
            string lang = Array.Exists(args, arg => arg == "--ui-lang=en") ? "en"
                : Array.Exists(args, arg => arg == "--ui-lang=de") ? "de"
                : ReadPreference("language", "de|en");
            // With no switch and no saved language, the current UI culture decides. For example,
            // de-DE gives "de", so German text.
            bool english = (lang ?? CultureInfo.CurrentUICulture.TwoLetterISOLanguageName) == "en";
            // Only a resolved "dark" selects the dark theme; a missing preference falls back to
            // light.
            bool dark = (Array.Exists(args, arg => arg == "--ui-theme=dark") ? "dark"
                : Array.Exists(args, arg => arg == "--ui-theme=light") ? "light"
                : ReadPreference("mode", "light|dark")) == "dark";
            string Localized(string de, string en) { return english ? en : de; }
            var window = new UpdateProgressWindow(english, dark);
            MainWindow = window;
            window.Show();
            window.Activate();
            // The Progress is created on the UI thread, so reports from the worker thread run
            // window.Update back on the UI thread.
            var progress = new Progress<(int Percent, string Status, bool Working)>(
                step => window.Update(step.Percent, step.Status, step.Working));
            try
            {
                string application = await System.Threading.Tasks.Task.Run(
                    () => SilentUpdate.Run(args, progress, english));
                window.Update(100, Localized("Installation abgeschlossen. NORNETRA wird geöffnet …",
                    "Installation complete. Opening NORNETRA …"), false);
                // The pause keeps the completion message visible before the app exits.
                await System.Threading.Tasks.Task.Delay(750);
                var relaunch = new ProcessStartInfo(application) { UseShellExecute = true };
                using (var launched = Process.Start(relaunch))
                {
                    // Process.Start can return null when no new process was started, which is
                    // treated as a failed launch.
                    if (launched == null)
                        throw new InvalidOperationException("App launch failed.");
                    window.Finish();
                    Shutdown(0);
                }
            }
            catch (Exception ex)
            {
                // A failure in the update, the pause or the launch ends here, with an error box
                // owned by the progress window and exit code 1.
                Trace.TraceError("NORNETRA update: " + ex);
                System.Windows.MessageBox.Show(window, Localized(
                    "Das Update konnte nicht abgeschlossen oder die App nicht geöffnet werden. "
                    + "Bitte öffne NORNETRA über das Startmenü und prüfe die Version.",
                    "The update could not finish or the app could not open. "
                    + "Open NORNETRA from Start and check its version."),
                    "NORNETRA Finance Control Pro",
                    System.Windows.MessageBoxButton.OK,
                    System.Windows.MessageBoxImage.Hand);
                window.Finish();
                Shutdown(1);
            }
        }
    }
}
