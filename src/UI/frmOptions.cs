/*
 * The language list and checkbox start from the values stored in the registry. Only the OK click
 * writes them back; Cancel closes without writing.
 */
using System;
using System.Windows.Forms;
using EasyMailTrimmer.Common;
using EasyMailTrimmerOLAddin.Common;

namespace EasyMailTrimmerOLAddin.UI
{
    /// <summary>
    /// The language of the add-in's texts and whether the add-in stays enabled; OK stores both.
    /// </summary>
    public class frmOptions : Form
    {
        /// <summary>
        /// In the same order as the combo box items, so SelectedIndex indexes this array.
        /// </summary>
        private static readonly string[] languages = { "en-US", "zh-CN" };
        private readonly ComboBox cboLanguage = new ComboBox { Name = "cboLanguage", DropDownStyle = ComboBoxStyle.DropDownList, Dock = DockStyle.Top };
        private readonly CheckBox chkEnabled = new CheckBox { Name = "chkEnabled", Dock = DockStyle.Top };

        public frmOptions()
        {
            Text = Utils.GetMessage("frmOptions");
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new System.Drawing.Size(300, 110);
            Button btnOK = new Button { Name = "btnOK", Text = Utils.GetMessage("btnOK"), DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            Button btnCancel = new Button { Text = Utils.GetMessage("btnCancel"), DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
            btnOK.Click += new EventHandler(btnOK_Click);
            cboLanguage.Items.AddRange(new object[] { "English", "简体中文" });
            // A stored culture not in the array gives IndexOf -1, and Math.Max turns that into 0,
            // English.
            cboLanguage.SelectedIndex = Math.Max(0, Array.IndexOf(languages, PublicClass.GetCurrentCultureLanguage()));
            chkEnabled.Text = Utils.GetMessage("chkEnabled");
            chkEnabled.Checked = PublicClass.GetAddinStatus();
            Controls.AddRange(new Control[] { btnCancel, btnOK, chkEnabled, cboLanguage, new Label { Text = Utils.GetMessage("lblLanguage"), Dock = DockStyle.Top } });
            AcceptButton = btnOK;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// Runs before the OK button's DialogResult closes the form. GetMessage reads the language
        /// anew on each call, so texts fetched after this use the new choice.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            PublicClass.SetCurrentCultureLanguage(languages[cboLanguage.SelectedIndex]);
            PublicClass.SetAddinStatus(chkEnabled.Checked);
        }
    }
}
