/*
 * Every public constructor ends in the private one, which takes kept-mail EntryIDs and a view mode
 * and reads the TrimmedEmails\kept\trimmed records that EmailsTrimmer.SaveAndDelete writes. Each
 * trimmed record becomes one lvEmails row carrying its saved copy's path in Tag, and each of its
 * attachment paths becomes an lvAttachments row. The attachment list covers all records shown, not
 * only the selected email. Selecting a row loads that path's text into txtEmail.
 */
using System;
using System.Collections;
using System.IO;
using System.Windows.Forms;
using EasyMailTrimmer.Common;
using Microsoft.Win32;

namespace EasyMailTrimmer.UI
{
    /// <summary>
    /// Lists the trimmed emails recorded under kept emails, and their saved attachments; selecting a
    /// trimmed email shows its saved copy.
    /// </summary>
    public class frmTrimmedEmails : Form
    {
        /// <summary>
        /// EmailOnly leaves out the attachment list, AttachmentOnly leaves out the email list, and
        /// simpleview shows both.
        /// </summary>
        public enum ViewMode { EmailOnly, AttachmentOnly, simpleview }

        private const string TrimmedEmailsKey = PublicClass.RegistryKey + @"\TrimmedEmails";
        private readonly ListView lvEmails = NewList("lvEmails", "colSender", "colSubject", "colReceived");
        private readonly ListView lvAttachments = NewList("lvAttachments", "colAttachment", "colPath");
        private readonly TextBox txtEmail = new TextBox { Name = "txtEmail", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill };

        /// <summary>
        /// Every record.
        /// </summary>
        public frmTrimmedEmails()
            : this(KeptEntryIds(), ViewMode.simpleview)
        {
        }

        /// <summary>
        /// The records of the given kept emails.
        /// </summary>
        public frmTrimmedEmails(ArrayList entryIds)
            : this(entryIds, ViewMode.simpleview)
        {
        }

        public frmTrimmedEmails(string entryId, ViewMode mode)
            : this(new ArrayList { entryId }, mode)
        {
        }

        private frmTrimmedEmails(IEnumerable entryIds, ViewMode mode)
        {
            Text = PublicClass.GetMessage("frmTrimmedEmails");
            Width = 700;
            Height = 500;
            // Docking goes from the last added control back to the first, so the lists take the
            // top and txtEmail, added first, fills what is left.
            Controls.Add(txtEmail);
            if (mode != ViewMode.EmailOnly) Controls.Add(lvAttachments);
            if (mode != ViewMode.AttachmentOnly) Controls.Add(lvEmails);
            lvEmails.SelectedIndexChanged += new EventHandler(lvEmails_SelectedIndexChanged);
            foreach (string entryId in entryIds)
            {
                using (RegistryKey kept = Registry.CurrentUser.OpenSubKey(TrimmedEmailsKey + @"\" + entryId))
                {
                    // An EntryID with no record is skipped.
                    if (kept == null) continue;
                    foreach (string trimmedId in kept.GetSubKeyNames())
                    {
                        using (RegistryKey trimmed = kept.OpenSubKey(trimmedId))
                        {
                            lvEmails.Items.Add(new ListViewItem(new string[] { (string)trimmed.GetValue("SenderName"), (string)trimmed.GetValue("Subject"), (string)trimmed.GetValue("ReceivedTime") }) { Tag = trimmed.GetValue("SavedPath") });
                            // A record without an Attachments value yields no rows.
                            foreach (string path in (string[])trimmed.GetValue("Attachments", new string[0]))
                            {
                                lvAttachments.Items.Add(new ListViewItem(new string[] { Path.GetFileName(path), path }));
                            }
                        }
                    }
                }
            }
        }

        private static ArrayList KeptEntryIds()
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(TrimmedEmailsKey))
            {
                // No TrimmedEmails key yet means an empty list and an empty form.
                return new ArrayList(key == null ? new string[0] : key.GetSubKeyNames());
            }
        }

        private static ListView NewList(string name, params string[] columns)
        {
            ListView list = new ListView { Name = name, View = View.Details, FullRowSelect = true, MultiSelect = false, Dock = DockStyle.Top, Height = 150 };
            foreach (string column in columns)
            {
                list.Columns.Add(PublicClass.GetMessage(column), 200);
            }
            return list;
        }

        private void lvEmails_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The event also fires when the selection is cleared, leaving nothing to show.
            if (lvEmails.SelectedItems.Count == 0) return;
            string savedPath = (string)lvEmails.SelectedItems[0].Tag;
            // If the saved copy is gone, its path is shown instead of its text.
            txtEmail.Text = File.Exists(savedPath) ? File.ReadAllText(savedPath) : savedPath;
        }
    }
}
