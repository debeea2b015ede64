/*
 * A fixed, centered dialog with a localized label and a marquee bar, which moves without tracking
 * any amount of work; nothing in the form closes it.
 */
using System.Windows.Forms;
using EasyMailTrimmer.Common;

namespace EasyMailTrimmer.UI
{
    /// <summary>
    /// Shown while the data for a view is gathered.
    /// </summary>
    public class frmPrepareDataProgressbar : Form
    {
        public frmPrepareDataProgressbar()
        {
            Text = "EasyMailTrimmer";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(300, 60);
            Controls.Add(new ProgressBar { Style = ProgressBarStyle.Marquee, Dock = DockStyle.Bottom });
            Controls.Add(new Label { Text = PublicClass.GetMessage("frmPrepareDataProgressbar"), Dock = DockStyle.Top });
        }
    }
}
