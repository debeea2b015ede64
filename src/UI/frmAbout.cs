/*
 * A fixed-size, centered dialog built in code with a localized title and OK text. lblVersion stays
 * empty until Show fills it, so the version has to be passed there.
 */
using System.Windows.Forms;
using EasyMailTrimmerOLAddin.Common;

namespace EasyMailTrimmerOLAddin.UI
{
    /// <summary>
    /// The product name and version.
    /// </summary>
    public class frmAbout : Form
    {
        private readonly Label lblVersion = new Label { Name = "lblVersion", Dock = DockStyle.Top };

        public frmAbout()
        {
            Text = Utils.GetMessage("frmAbout");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(300, 100);
            Button btnOK = new Button { Text = Utils.GetMessage("btnOK"), DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Controls.Add(btnOK);
            Controls.Add(lblVersion);
            // Added last, so it docks first and sits above lblVersion.
            Controls.Add(new Label { Text = "EasyMailTrimmer", Dock = DockStyle.Top, Font = new System.Drawing.Font(Font, System.Drawing.FontStyle.Bold) });
            AcceptButton = btnOK;
        }

        /// <summary>
        /// Hides Form.Show(). The version goes into the {0} slot of the lblVersion message, and
        /// modal chooses ShowDialog over Show.
        /// </summary>
        public void Show(bool modal, string version)
        {
            lblVersion.Text = string.Format(Utils.GetMessage("lblVersion"), version);
            if (modal) ShowDialog();
            else Show();
        }
    }
}
