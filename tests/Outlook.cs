/*
 * Runs every test on one long-lived WinForms thread that acts as Outlook's main thread, loading
 * the example with the chosen version and mail folder. A timer started by Run notes each modal
 * dialog in Shown and closes it with Answer's result. The helpers find bars, windows and list rows
 * by name or caption, click items, and pump messages so that queued events run. Run wipes the
 * add-in's registry tree and disposes every form, so no test depends on another.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using EasyMailTrimmer.BLL;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EasyMailTrimmer.Tests
{
    /// <summary>
    /// Runs each test on one thread, as Outlook's main thread: the example loads the add-in
    /// into the stand-in Outlook, the registry lives in the HOME that tests.runsettings gives, and every modal
    /// dialog is noted in Shown and answered by Answer.
    /// </summary>
    internal static class Outlook
    {
        /// <summary>
        /// Resolved four levels up from the test output folder.
        /// </summary>
        public static readonly string SampleMail = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../stubs/mail"));
        /// <summary>
        /// Dialog texts in the order shown, cleared at the start of each Run.
        /// </summary>
        public static readonly List<string> Shown = new List<string>();
        /// <summary>
        /// Called once per modal form; Run resets it to return OK.
        /// </summary>
        public static Func<Form, DialogResult> Answer;
        /// <summary>
        /// A control created on the UI thread; Run reaches that thread through its Invoke.
        /// </summary>
        private static Control ui;

        static Outlook()
        {
            // Mono's WinForms posts every callback to the first thread that used it, so all tests
            // share one thread.
            ManualResetEvent ready = new ManualResetEvent(false);
            // The control is made on the new thread so that its handle belongs to that thread;
            // waiting on ready keeps ui non-null before any test uses it.
            Control control = null;
            Thread thread = new Thread(() =>
            {
                control = new Control();
                control.CreateControl();
                ready.Set();
                System.Windows.Forms.Application.Run();
            });
            // A background thread lets the test process exit while its message loop still runs.
            thread.IsBackground = true;
            // WinForms needs a single-threaded apartment.
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            ready.WaitOne();
            ui = control;
        }

        public static ExplorerClass Explorer
        {
            // A new Application object is made on each read, and its active explorer is cast to
            // the class that owns the main window.
            get { return (ExplorerClass)new Microsoft.Office.Interop.Outlook.Application().ActiveExplorer(); }
        }

        /// <summary>
        /// Invoke blocks until the test has finished on the UI thread; a failure is caught there
        /// and rethrown here with its original stack.
        /// </summary>
        public static void Run(string version, Action test, string mailFolder = null)
        {
            Exception failure = null;
            ui.Invoke(new Action(() =>
            {
                // Add returns false for a form already seen, so each dialog is noted and answered
                // only once.
                HashSet<Form> answered = new HashSet<Form>();
                System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 50 };
                timer.Tick += delegate
                {
                    foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().Where(f => f.Modal && answered.Add(f)).ToList())
                    {
                        // A form with a private msgbox_text field contributes that text; other
                        // modal forms contribute their title.
                        FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        Shown.Add(text == null ? form.Text : (string)text.GetValue(form));
                        // Setting DialogResult closes the modal form with Answer's result.
                        form.DialogResult = Answer(form);
                    }
                };
                try
                {
                    // The false argument means no error when the key is missing.
                    Registry.CurrentUser.DeleteSubKeyTree(@"Software\KM Sciences", false);
                    Shown.Clear();
                    Answer = form => DialogResult.OK;
                    timer.Start();
                    Example.Program.Load(mailFolder ?? SampleMail, version);
                    Explorer.Window.Show();
                    test();
                }
                catch (Exception ex)
                {
                    failure = ex;
                }
                finally
                {
                    timer.Dispose();
                    // Every form, the main window included, is disposed so the next test starts
                    // with none open.
                    foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList()) form.Dispose();
                }
            }));
            if (failure != null) ExceptionDispatchInfo.Capture(failure).Throw();
        }

        /// <summary>
        /// Clicks a command bar item of a window (the main window when none is given) by its captions.
        /// </summary>
        public static void Click(string bar, params string[] captions)
        {
            Click(Explorer.Window, bar, captions);
        }

        public static void Click(Form window, string bar, params string[] captions)
        {
            // First throws when the window has no bar of that name.
            ToolStripItemCollection items = window.Controls.OfType<ToolStrip>().First(s => s.Name == bar).Items;
            ToolStripItem item = null;
            foreach (string caption in captions)
            {
                item = items.Cast<ToolStripItem>().First(i => i.Text == caption);
                // Each caption goes one level down; an item without a drop-down leaves items null,
                // so a further caption would throw.
                items = item is ToolStripDropDownItem ? ((ToolStripDropDownItem)item).DropDownItems : null;
            }
            item.PerformClick();
            // Pumping lets the click's queued work run before the caller checks anything.
            Pump();
        }

        public static List<string> Captions(string bar)
        {
            // A missing bar yields an empty list.
            ToolStrip strip = Explorer.Window.Controls.OfType<ToolStrip>().FirstOrDefault(s => s.Name == bar);
            if (strip == null) return new List<string>();
            // Every top-level item is cast to a drop-down item, and only its direct children are
            // added after it.
            return strip.Items.Cast<ToolStripItem>().SelectMany(i => new[] { i }.Concat(((ToolStripDropDownItem)i).DropDownItems.Cast<ToolStripItem>()))
                .Where(i => i.Available).Select(i => i.Text).ToList();
        }

        private static ListView Inbox
        {
            // The inbox is the first ListView on the main window.
            get { return Explorer.Window.Controls.OfType<ListView>().First(); }
        }

        /// <summary>
        /// The senders of the mails left in the inbox.
        /// </summary>
        public static List<string> Senders()
        {
            return Inbox.Items.Cast<ListViewItem>().Select(i => i.Text).ToList();
        }

        public static MailItem Mail(string sender)
        {
            // Each row's Tag holds its MailItem; a sender with no row makes First throw.
            return (MailItem)Inbox.Items.Cast<ListViewItem>().First(i => i.Text == sender).Tag;
        }

        public static void Select(params string[] senders)
        {
            // Rows whose sender is not listed are deselected.
            foreach (ListViewItem item in Inbox.Items) item.Selected = senders.Contains(item.Text);
        }

        /// <summary>
        /// Clicks Mail Trimmer on the selected mails and waits for the trim to end.
        /// </summary>
        public static void Trim(params string[] senders)
        {
            Select(senders);
            Click("EasyMailTrimmer", "&Mail Trimmer");
            DateTime until = DateTime.Now.AddSeconds(20);
            while (!EmailsTrimmer.end && DateTime.Now < until) Pump();
            Pump();
        }

        public static void Pump()
        {
            // Five rounds of events and 20 ms sleeps take about 100 ms, long enough for the 50 ms
            // timer to tick.
            for (int i = 0; i < 5; i++)
            {
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public static T Open<T>() where T : Form
        {
            // Returns the newest open form of that type, or null when there is none.
            return System.Windows.Forms.Application.OpenForms.OfType<T>().LastOrDefault();
        }

        public static Form Window(string title)
        {
            // Matches titles by prefix and returns the newest match, or null, which tests check
            // for.
            return System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Text.StartsWith(title));
        }

        public static List<string> Rows(Form form, string list)
        {
            Control[] found = form.Controls.Find(list, true);
            // Null means no such list, which is not the same as an empty list; the search covers
            // nested controls.
            return found.Length == 0 ? null : ((ListView)found[0]).Items.Cast<ListViewItem>().Select(i => i.Text).ToList();
        }
    }
}
