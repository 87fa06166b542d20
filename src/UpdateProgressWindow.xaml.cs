using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace AlviVo
{
    /// <summary>Progress of the silent update, in German or English, light or dark.</summary>
    public partial class UpdateProgressWindow : Window
    {
        // Set by Finish; until then the user cannot close the window, since the update goes on
        // without it and the error dialog is owned by it.
        private bool finished;

        public UpdateProgressWindow(bool english, bool dark)
        {
            InitializeComponent();
            Title = english ? "NORNETRA update" : "NORNETRA-Update";
            Heading.Text = english
                ? "Updating NORNETRA Finance Control Pro"
                : "NORNETRA Finance Control Pro wird aktualisiert";
            // The text blocks inherit the window's foreground.
            Background = new SolidColorBrush(dark ? Color.FromRgb(0x20, 0x20, 0x20) : Colors.White);
            Foreground = new SolidColorBrush(dark ? Color.FromRgb(0xF0, 0xF0, 0xF0) : Color.FromRgb(0x1A, 0x1A, 0x1A));
        }

        public void Update(int percent, string status, bool working)
        {
            Bar.Value = percent;
            Status.Text = status;
            Cursor = working ? Cursors.Wait : null;
        }

        public void Finish()
        {
            finished = true;
            Close();
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            e.Cancel = !finished;
            base.OnClosing(e);
        }
    }
}
