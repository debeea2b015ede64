// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook), not the real Outlook: one
// running instance a process, its inbox read from a folder of .eml files, its windows WinForms forms.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using EasyMailTrimmerOLAddin.Office1;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlItemType { olMailItem = 0 }

    public enum OlAttachmentType { olByValue = 1 }

    public enum OlSaveAsType { olTXT = 0 }

    public delegate void ExplorerEvents_CloseEventHandler();

    public delegate void InspectorEvents_CloseEventHandler();

    public delegate void InspectorsEvents_NewInspectorEventHandler(Inspector Inspector);

    /// <summary>A handle on the running Outlook: every instance reaches the same one, as over COM.</summary>
    public class Application
    {
        private static string version;
        private static NameSpace session;
        private static ExplorerClass explorer;
        private static Inspectors inspectors;

        /// <summary>The host's part: starts Outlook on the mails of a folder, as the given version.</summary>
        public static Application Start(string mailFolder, string outlookVersion)
        {
            version = outlookVersion;
            COMAddIn.Loaded.Clear();
            inspectors = new Inspectors();
            session = new NameSpace(Directory.GetFiles(mailFolder, "*.eml").OrderBy(f => f).Select(f => new MailItem(f)).ToList());
            explorer = new ExplorerClass(session.Items);
            return new Application();
        }

        /// <summary>Calls into an add-in as COM does: what it throws is logged and the host goes on.</summary>
        internal static void Raise(Action call)
        {
            try
            {
                call();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex);
            }
        }

        public string Version { get { return version; } }

        public NameSpace Session { get { return session; } }

        public Inspectors Inspectors { get { return inspectors; } }

        public object CreateItem(OlItemType ItemType)
        {
            return new MailItem(null);
        }

        public Explorer ActiveExplorer()
        {
            return explorer;
        }
    }

    public class NameSpace
    {
        internal readonly List<MailItem> Items;

        internal NameSpace(List<MailItem> items)
        {
            Items = items;
        }

        public object GetItemFromID(string EntryIDItem, object EntryIDStore)
        {
            return Items.First(m => m.EntryID == EntryIDItem);
        }
    }

    public interface Explorer
    {
        Selection Selection { get; }
    }

    /// <summary>
    /// Indexed from 0 as a List, unlike Outlook's Selection, whose items are counted from 1.
    /// </summary>
    public class Selection : List<object>
    {
    }

    public class ExplorerClass : Explorer
    {
        /// <summary>The main window, which the host shows.</summary>
        public readonly Form Window = new Form { Text = "Inbox - Outlook (stand-in)", Width = 720, Height = 420 };
        private readonly ListView inbox = new ListView { View = View.Details, FullRowSelect = true, Dock = DockStyle.Fill };

        internal ExplorerClass(List<MailItem> mails)
        {
            inbox.Columns.Add("From", 160);
            inbox.Columns.Add("Subject", 300);
            inbox.Columns.Add("Received", 140);
            foreach (MailItem mail in mails)
            {
                inbox.Items.Add(new ListViewItem(new[] { mail.SenderName, mail.Subject, mail.ReceivedTime.ToString("g") }) { Tag = mail, Name = mail.EntryID });
            }
            inbox.DoubleClick += delegate { ((MailItem)inbox.SelectedItems[0].Tag).Display(false); };
            Window.Controls.Add(inbox);
            CommandBars = new CommandBars(Window);
            Window.FormClosed += delegate { Application.Raise(() => ExplorerEvents_Event_Close()); };
        }

        public event ExplorerEvents_CloseEventHandler ExplorerEvents_Event_Close = delegate { };

        public CommandBars CommandBars { get; private set; }

        public Selection Selection
        {
            get
            {
                Selection selection = new Selection();
                foreach (ListViewItem item in inbox.SelectedItems) selection.Add(item.Tag);
                return selection;
            }
        }

        /// <summary>Takes a deleted mail out of the list, on the window's thread as COM would.</summary>
        internal void Remove(MailItem mail)
        {
            if (Window.InvokeRequired) Window.Invoke(new Action(() => Remove(mail)));
            else inbox.Items.RemoveByKey(mail.EntryID);
        }
    }

    public interface Inspector
    {
        object CurrentItem { get; }
    }

    public class InspectorClass : Inspector
    {
        /// <summary>The mail window.</summary>
        public readonly Form Window = new Form { Width = 600, Height = 400 };

        internal InspectorClass(MailItem mail)
        {
            CurrentItem = mail;
            Window.Text = mail.Subject + " - Message (stand-in)";
            Window.Controls.Add(new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = mail.Text() });
            CommandBars = new CommandBars(Window);
            Window.FormClosed += delegate { Application.Raise(() => InspectorEvents_Event_Close()); };
        }

        public event InspectorEvents_CloseEventHandler InspectorEvents_Event_Close = delegate { };

        public object CurrentItem { get; private set; }

        public CommandBars CommandBars { get; private set; }
    }

    public class Inspectors
    {
        public event InspectorsEvents_NewInspectorEventHandler NewInspector = delegate { };

        /// <summary>Opens a mail window: NewInspector first, then from version 12 on each add-in's ribbon.</summary>
        internal void Open(MailItem mail, bool modal)
        {
            InspectorClass inspector = new InspectorClass(mail);
            Application.Raise(() => NewInspector(inspector));
            if (int.Parse(new Application().Version.Split('.')[0]) >= 12)
            {
                string ribbonId = string.IsNullOrEmpty(mail.EntryID) ? "Microsoft.Outlook.Mail.Compose" : "Microsoft.Outlook.Mail.Read";
                foreach (IRibbonExtensibility addIn in COMAddIn.Loaded.Select(a => a.AddIn).OfType<IRibbonExtensibility>())
                {
                    Application.Raise(() => CommandBars.Dock(inspector.Window, Ribbon.Build(addIn, addIn.GetCustomUI(ribbonId), inspector)));
                }
            }
            if (modal) inspector.Window.ShowDialog();
            else inspector.Window.Show();
        }
    }

    public class MailItem
    {
        private string html;

        /// <summary>Reads NAME.eml (headers, a blank line, the body) and the files in NAME.files; no file is a new mail.</summary>
        internal MailItem(string file)
        {
            Attachments = new Attachments();
            if (file == null) return;
            EntryID = string.Concat(Encoding.UTF8.GetBytes(Path.GetFileNameWithoutExtension(file)).Select(b => b.ToString("x2")));
            string[] parts = File.ReadAllText(file).Replace("\r\n", "\n").Split(new[] { "\n\n" }, 2, StringSplitOptions.None);
            Dictionary<string, string> headers = parts[0].Split('\n').Select(l => l.Split(new[] { ':' }, 2)).ToDictionary(h => h[0], h => h[1].Trim());
            SenderName = headers["From"];
            To = headers["To"];
            Subject = headers["Subject"];
            ReceivedTime = DateTime.Parse(headers["Date"], CultureInfo.InvariantCulture);
            Body = parts.Length > 1 ? parts[1] : "";
            string folder = Path.ChangeExtension(file, "files");
            if (!Directory.Exists(folder)) return;
            foreach (string attachment in Directory.GetFiles(folder)) Attachments.Add(attachment, OlAttachmentType.olByValue, 1, Path.GetFileName(attachment));
        }

        public string EntryID { get; private set; }

        public string SenderName { get; private set; }

        public DateTime ReceivedTime { get; private set; }

        public string Subject { get; set; }

        public string To { get; set; }

        public string Body { get; set; }

        public string HTMLBody
        {
            get { return html; }
            set { html = value; Body = Regex.Replace(value, "<[^>]+>", ""); }
        }

        public Attachments Attachments { get; private set; }

        public void Display(object Modal)
        {
            new Application().Inspectors.Open(this, true.Equals(Modal));
        }

        /// <summary>
        /// Type is ignored and the file is always the text of Text(), unlike Outlook, where Type
        /// picks the saved format.
        /// </summary>
        public void SaveAs(string Path, object Type)
        {
            File.WriteAllText(Path, Text());
        }

        /// <summary>
        /// Only takes the row out of the inbox list. The .eml file and the session's Items keep the
        /// mail, so GetItemFromID still finds it, unlike Outlook, which moves a deleted mail to
        /// Deleted Items.
        /// </summary>
        public void Delete()
        {
            ((ExplorerClass)new Application().ActiveExplorer()).Remove(this);
        }

        internal string Text()
        {
            return "From: " + SenderName + "\r\nTo: " + To + "\r\nSubject: " + Subject + "\r\nDate: " + ReceivedTime.ToString("yyyy-MM-dd HH:mm")
                + "\r\nAttachments: " + string.Join(", ", Attachments.Select(a => a.FileName)) + "\r\n\r\n" + Body;
        }
    }

    public class Attachments : List<Attachment>
    {
        public Attachment Add(object Source, object Type, object Position, object DisplayName)
        {
            Attachment attachment = new Attachment(Source, (string)DisplayName);
            Add(attachment);
            return attachment;
        }
    }

    /// <summary>A file of the mail's folder, or a mail attached by value.</summary>
    public class Attachment
    {
        private readonly object source;

        internal Attachment(object source, string displayName)
        {
            this.source = source;
            FileName = source is MailItem ? displayName + ".txt" : displayName;
        }

        public string FileName { get; private set; }

        public void SaveAsFile(string Path)
        {
            MailItem mail = source as MailItem;
            if (mail != null) mail.SaveAs(Path, OlSaveAsType.olTXT);
            else File.Copy((string)source, Path, true);
        }
    }
}
