using System;
using System.Diagnostics;
using System.Windows;

namespace AlviVo
{
    /// <summary>The installer's main window: starts the embedded installer with its own wizard.</summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void Install_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string setup = SilentUpdate.WriteInstaller();
                using (var started = Process.Start(new ProcessStartInfo(setup) { UseShellExecute = true }))
                {
                    if (started == null)
                        throw new InvalidOperationException("Installer start failed.");
                }
                // The wizard takes over; closing the main window ends the program.
                Close();
            }
            catch (Exception ex)
            {
                // The window stays open, so the user can try again.
                Trace.TraceError("AlviVo install: " + ex);
                MessageBox.Show(this, "Die Installation konnte nicht gestartet werden: " + ex.Message,
                    "NORNETRA Finance Control Pro", MessageBoxButton.OK, MessageBoxImage.Hand);
            }
        }
    }
}
