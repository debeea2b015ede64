/*
 * TrimEmail filters and sorts the selection on the calling thread, then hands the list to a
 * BackgroundWorker, so it returns before any mail is touched. The worker visits mails oldest first
 * and looks for the latest later mail whose normalized body contains the current mail's body. When
 * it finds one, SaveAndDelete writes a text copy, the attachments and a registry record, then
 * deletes the mail. The completion handler resets end and reports an error or the count. The
 * fields savePath, showResult and trimmed carry one run's settings and result from TrimEmail
 * through the worker to that handler.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using EasyMailTrimmer.Common;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;

namespace EasyMailTrimmer.BLL
{
    /// <summary>
    /// Trims the mails selected in Outlook: a mail whose whole text a later selected mail quotes is
    /// saved, recorded under the latest such mail, and deleted.
    /// </summary>
    public class EmailsTrimmer
    {
        /// <summary>
        /// True while no trim runs; the caller sets it false before TrimEmail.
        /// </summary>
        public static bool end = true;
        private BackgroundWorker backgroundWorker;
        private string savePath;
        private bool showResult;
        private int trimmed;

        public void TrimEmail(string savePath, bool showResult)
        {
            try
            {
                this.savePath = Path.Combine(savePath, "EasyMailTrimmer");
                this.showResult = showResult;
                Microsoft.Office.Interop.Outlook.Application olApplication = new Microsoft.Office.Interop.Outlook.Application();
                Dictionary<string, string> crashedEmailList = PublicClass.ReadCrashEmailList();
                // OfType drops selected items that are not mails. After sorting by ReceivedTime,
                // every mail after index i came no earlier than mail i.
                List<MailItem> mails = olApplication.ActiveExplorer().Selection.OfType<MailItem>()
                    .Where(m => !crashedEmailList.ContainsKey(m.EntryID)).OrderBy(m => m.ReceivedTime).ToList();
                if (mails.Count == 0)
                {
                    // No worker will run to reset end, so it is reset here.
                    end = true;
                    MessageBox.Show(PublicClass.GetMessage("Message_00030"), "EasyMailTrimmer", MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                backgroundWorker = new BackgroundWorker();
                backgroundWorker.WorkerSupportsCancellation = true;
                backgroundWorker.DoWork += new DoWorkEventHandler(backgroundWorker_DoWork);
                backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(backgroundWorker_RunWorkerCompleted);
                backgroundWorker.RunWorkerAsync(mails);
            }
            catch
            {
                // Without this, a failure before the worker starts would leave end false.
                end = true;
                throw;
            }
        }

        public void CancelBackgroundWorker()
        {
            // This only requests a stop. DoWork checks between mails, so the mail in progress is
            // still saved and deleted.
            if (backgroundWorker != null && backgroundWorker.IsBusy)
                backgroundWorker.CancelAsync();
        }

        /// <summary>
        /// Quote marks at line starts go and each run of white space becomes one space, so a quoted
        /// copy of a mail reads the same as the mail.
        /// </summary>
        private static string NormalizeBody(string body)
        {
            // Multiline lets ^ match each line start, so "  > > Hi" becomes "Hi". A null body
            // counts as "".
            string unquoted = Regex.Replace(body ?? "", @"^[ \t]*(>[ \t]*)+", "", RegexOptions.Multiline);
            // \s also matches line breaks, so differently wrapped copies compare equal: "Hi\nthere
            // " becomes "Hi there".
            return Regex.Replace(unquoted, @"\s+", " ").Trim();
        }

        private void backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            List<MailItem> mails = (List<MailItem>)e.Argument;
            Dictionary<MailItem, string> bodies = new Dictionary<MailItem, string>();
            // Each body is normalized at most once per run, although the search below reads later
            // bodies again for every earlier mail.
            Func<MailItem, string> bodyOf = m => bodies.ContainsKey(m) ? bodies[m] : (bodies[m] = NormalizeBody(m.Body));
            trimmed = 0;
            for (int i = 0; i < mails.Count; i++)
            {
                if (backgroundWorker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                MailItem mail = mails[i];
                // Written before the body is read and cleared after. If the process stops or
                // DoWork throws on this mail, its EntryID stays in the registry.
                PublicClass.SetCrashedEmailEntryID(mail.EntryID);
                string body = bodyOf(mails[i]);
                // Later mails come after this one; the last that quotes it keeps the record.
                MailItem kept = body == "" ? null : mails.Skip(i + 1)
                    .LastOrDefault(m => m.ReceivedTime > mail.ReceivedTime && bodyOf(m).Contains(body));
                if (kept != null)
                {
                    SaveAndDelete(mail, kept.EntryID);
                    trimmed++;
                }
                PublicClass.SetCrashedEmailEntryID("");
            }
        }

        /// <summary>
        /// Saves the mail and its attachments, records them under the kept mail, then deletes it.
        /// </summary>
        private void SaveAndDelete(MailItem mail, string keptEntryId)
        {
            Directory.CreateDirectory(savePath);
            string copyPath = Path.Combine(savePath, mail.EntryID + ".txt");
            mail.SaveAs(copyPath, OlSaveAsType.olTXT);
            List<string> attachmentPaths = new List<string>();
            foreach (Attachment attachment in mail.Attachments)
            {
                string attachmentPath = Path.Combine(savePath, mail.EntryID + "_" + attachment.FileName);
                attachment.SaveAsFile(attachmentPath);
                attachmentPaths.Add(attachmentPath);
            }
            // CreateSubKey makes the whole TrimmedEmails\kept\trimmed path; HasTrimmedEmails and
            // frmTrimmedEmails read this layout.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(PublicClass.RegistryKey + @"\TrimmedEmails\" + keptEntryId + @"\" + mail.EntryID))
            {
                key.SetValue("Subject", mail.Subject ?? "");
                key.SetValue("SenderName", mail.SenderName ?? "");
                key.SetValue("ReceivedTime", mail.ReceivedTime.ToString("yyyy-MM-dd HH:mm"));
                key.SetValue("SavedPath", copyPath);
                key.SetValue("Attachments", attachmentPaths.ToArray());
            }
            // Deleting comes last, so a failure while saving leaves the mail in place and reaches
            // RunWorkerCompleted as e.Error.
            mail.Delete();
        }

        private void backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            end = true;
            // A cancelled run shows nothing, and the count is shown only when showResult was set.
            if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, "EasyMailTrimmer", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else if (showResult && !e.Cancelled)
            {
                MessageBox.Show(string.Format(PublicClass.GetMessage("Message_00031"), trimmed), "EasyMailTrimmer", MessageBoxButtons.OK, MessageBoxIcon.Information);
            }
        }
    }
}
