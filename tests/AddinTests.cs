/*
 * Drives the add-in end to end through the Outlook that Outlook.Run loads, one scenario per test:
 * menus and toolbars, trimming and its registry records, crash markers, the trimmed-mail views on
 * the 11.0 toolbar and the 12.0 ribbon, options, purchase, help, about and unloading. Each test
 * clicks captions, then checks captions, inbox rows, dialog texts noted in Outlook.Shown and
 * registry values. Dialogs are answered by Outlook.Answer, which tests replace to fill in the
 * options dialog, read the about dialog or answer the crash prompt.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using EasyMailTrimmer.BLL;
using EasyMailTrimmer.Common;
using EasyMailTrimmer.UI;
using EasyMailTrimmerOLAddin.UI;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Win32;
using Xunit;

namespace EasyMailTrimmer.Tests
{
    public class AddinTests
    {
        /// <summary>
        /// Trim records sit under this key, one subkey per kept mail's EntryID with one subkey per
        /// trimmed original beneath it.
        /// </summary>
        private const string TrimmedEmails = PublicClass.RegistryKey + @"\TrimmedEmails\";
        /// <summary>
        /// Passing these four senders to Outlook.Trim selects every mail they sent before Mail
        /// Trimmer is clicked.
        /// </summary>
        private static readonly string[] Everyone = { "Alice Chen", "Bob Li", "Carol Wu", "Dan Zhou" };

        [Fact]
        public void LoadingBuildsTheMenuAndToolbar()
        {
            Outlook.Run("12.0", () =>
            {
                // Captions lists the top items and one level of their children, so the View
                // submenu's own entries show only on the toolbar below.
                Assert.Equal(new[] { "EasyMailTrimmer", "&Mail Trimmer", "&View Trimmed Emails", "&Options...", "&Tell a Friend...", "Product A&ctivation...", "&Buy Now", "&Help", "A&bout..." }, Outlook.Captions("Menu Bar"));
                Assert.Equal(new[] { "&Mail Trimmer", "&View Trimmed Emails", "&All", "In &Selected" }, Outlook.Captions("EasyMailTrimmer"));
            });
        }

        [Fact]
        public void TrimmingSavesRecordsAndDeletesTheQuotedMails()
        {
            Outlook.Run("12.0", () =>
            {
                // EntryIDs are read before the trim, because Outlook.Mail looks the sender up
                // among inbox rows and the original is gone afterwards.
                string kept = Outlook.Mail("Carol Wu").EntryID;
                string original = Outlook.Mail("Alice Chen").EntryID;
                Outlook.Trim(Everyone);

                Assert.Equal(new[] { "Carol Wu", "Dan Zhou" }, Outlook.Senders());
                Assert.Contains("2 email(s) trimmed.", Outlook.Shown);
                using (RegistryKey record = Registry.CurrentUser.OpenSubKey(TrimmedEmails + kept + @"\" + original))
                {
                    // Two originals were trimmed into this one kept mail, so it holds two record
                    // subkeys.
                    Assert.Equal(2, Registry.CurrentUser.OpenSubKey(TrimmedEmails + kept).SubKeyCount);
                    // SavedPath names a file holding the original's body, and Attachments is a
                    // string array with one saved file per attachment.
                    Assert.Contains("Attached is the project plan", File.ReadAllText((string)record.GetValue("SavedPath")));
                    Assert.Contains("Release  (March)", File.ReadAllText(((string[])record.GetValue("Attachments")).Single()));
                }
                // An empty marker after a successful trim shows that no mail was left half done.
                Assert.Equal("", PublicClass.GetCrashedEmailEntryID());
                Assert.True(EmailsTrimmer.end);
            });
        }

        [Fact]
        public void TrimmingSkipsCrashedMailsAndNeedsASelection()
        {
            Outlook.Run("12.0", () =>
            {
                // With no senders, every row is deselected, so the trim stops at the selection
                // prompt.
                Outlook.Trim();
                Assert.Contains("Please select the emails to trim.", Outlook.Shown);
                Assert.True(EmailsTrimmer.end);

                // A mail on the crash list is skipped, so its sender stays in the inbox while the
                // others are still trimmed.
                PublicClass.AddCrashEmailToCrashList(Outlook.Mail("Bob Li").EntryID);
                Outlook.Trim(Everyone);
                Assert.Equal(new[] { "Bob Li", "Carol Wu", "Dan Zhou" }, Outlook.Senders());
            });
        }

        [Fact]
        public void OnlyALaterMailWithTheWholeTextMakesOneRedundant()
        {
            string folder = Path.Combine(Path.GetTempPath(), "EasyMailTrimmer.Tests.mail");
            Directory.CreateDirectory(folder);
            // Each row is a file name, a day of the month and a body: empty1 and long fall on day
            // 01, empty2 and short on day 02.
            string[][] mails = { new[] { "empty1", "01", "" }, new[] { "empty2", "02", "" }, new[] { "long", "01", "Short text, then more." }, new[] { "short", "02", "Short text," } };
            foreach (string[] mail in mails)
            {
                File.WriteAllText(Path.Combine(folder, mail[0] + ".eml"), "From: " + mail[0] + "\nTo: x\nSubject: s\nDate: 2026-12-" + mail[1] + " 10:00:00\n\n" + mail[2]);
            }
            Outlook.Run("12.0", () =>
            {
                // The later "short" lacks the rest of the earlier "long", and the two empty mails
                // make neither one redundant, so all four are kept.
                Outlook.Trim("empty1", "empty2", "long", "short");
                Assert.Equal(4, Outlook.Senders().Count);
                Assert.Contains("0 email(s) trimmed.", Outlook.Shown);
            }, folder);
        }

        [Fact]
        public void AFailedTrimIsShownAndLeavesTheCrashMarker()
        {
            string savePath = Path.Combine(Path.GetTempPath(), "EasyMailTrimmer");
            if (Directory.Exists(savePath)) Directory.Delete(savePath, true);
            // A file placed where the save folder must go makes creating that folder fail during
            // the trim.
            File.WriteAllText(savePath, "in the way");
            try
            {
                Outlook.Run("12.0", () =>
                {
                    string original = Outlook.Mail("Alice Chen").EntryID;
                    Outlook.Trim(Everyone);
                    // The failing trim leaves the marker on the first original it was saving.
                    Assert.Equal(original, PublicClass.GetCrashedEmailEntryID());
                    // The single dialog is the error, not the trimmed count.
                    Assert.DoesNotContain("trimmed", Outlook.Shown.Single());
                    Assert.Equal(4, Outlook.Senders().Count);
                    Assert.True(EmailsTrimmer.end);
                });
            }
            finally
            {
                // The blocking file is removed even when an assertion fails, so later tests can
                // save again.
                File.Delete(savePath);
            }
        }

        [Fact]
        public void ViewTrimmedEmailsListsAllOrThoseOfTheSelection()
        {
            Outlook.Run("12.0", () =>
            {
                Outlook.Trim(Everyone);
                Outlook.Click("Menu Bar", "EasyMailTrimmer", "&View Trimmed Emails", "&All");
                // All lists every trimmed original, in any order, so the rows are sorted before
                // comparing.
                Assert.Equal(new[] { "Alice Chen", "Bob Li" }, Outlook.Rows(Outlook.Open<frmTrimmedEmails>(), "lvEmails").OrderBy(s => s));

                Outlook.Select("Dan Zhou");
                Outlook.Click("EasyMailTrimmer", "&View Trimmed Emails", "In &Selected");
                // The selected mail has no records, so In Selected lists nothing.
                Assert.Empty(Outlook.Rows(Outlook.Open<frmTrimmedEmails>(), "lvEmails"));
            });
        }

        [Fact]
        public void AMailWindowOnOutlook11HasTheViewTrimmedEmailsToolbar()
        {
            // On 11.0 a mail window gets a ViewTrimmedEmails command bar instead of a ribbon.
            Outlook.Run("11.0", () =>
            {
                Outlook.Trim(Everyone);
                Outlook.Mail("Carol Wu").Display(false);
                Form window = Outlook.Window("RE: Project plan");
                Outlook.Click(window, "ViewTrimmedEmails", "&View Trimmed Emails");
                frmTrimmedEmails emails = Outlook.Open<frmTrimmedEmails>();
                Assert.Equal(2, Outlook.Rows(emails, "lvEmails").Count);
                // Rows returns null here because this form has no lvAttachments control at all,
                // unlike the 12.0 form.
                Assert.Null(Outlook.Rows(emails, "lvAttachments"));

                Outlook.Click(window, "ViewTrimmedEmails", "View Trimmed &Attachments");
                // The attachments button opens a form whose lvAttachments holds the saved
                // attachment path.
                Assert.EndsWith("plan.txt", Outlook.Rows(Outlook.Open<frmTrimmedEmails>(), "lvAttachments").Single());

                Outlook.Mail("Dan Zhou").Display(false);
                Outlook.Click(Outlook.Window("Lunch"), "ViewTrimmedEmails", "&View Trimmed Emails");
                // A mail with no records gets a message box and no list form.
                Assert.Contains("This email has no trimmed emails.", Outlook.Shown);
            });
        }

        [Fact]
        public void AMailWindowOnOutlook12HasTheRibbonButton()
        {
            Outlook.Run("12.0", () =>
            {
                Outlook.Trim(Everyone);
                Outlook.Mail("Carol Wu").Display(false);
                // On 12.0 the window's "Ribbon" strip is built from the add-in's ribbon XML, and
                // the button calls the add-in's onAction method.
                Outlook.Click(Outlook.Window("RE: Project plan"), "Ribbon", "View Trimmed Emails");
                frmTrimmedEmails emails = Outlook.Open<frmTrimmedEmails>();
                Assert.Equal(2, Outlook.Rows(emails, "lvEmails").Count);
                // This form has an attachments list, holding one row.
                Assert.Single(Outlook.Rows(emails, "lvAttachments"));

                Outlook.Mail("Dan Zhou").Display(false);
                Outlook.Click(Outlook.Window("Lunch"), "Ribbon", "View Trimmed Emails");
                Assert.Contains("This email has no trimmed emails.", Outlook.Shown);
            });
        }

        [Fact]
        public void OptionsChangeTheLanguageAtOnceAndCanDisableTheAddin()
        {
            Outlook.Run("12.0", () =>
            {
                // The options dialog is filled in by the timer that answers modal forms: language
                // index 1, add-in still enabled.
                Outlook.Answer = form => Choose(form, 1, true);
                Outlook.Click("Menu Bar", "EasyMailTrimmer", "&Options...");
                // The new language takes effect at once, and the menu keeps its place after the
                // top item.
                Assert.Equal("邮件精简(&M)", Outlook.Captions("Menu Bar")[1]);

                Outlook.Answer = form => Choose(form, 1, false);
                // The Options caption must now be given in the new language.
                Outlook.Click("Menu Bar", "EasyMailTrimmer", "选项(&O)...");
                // With the add-in disabled, neither bar shows any available caption.
                Assert.Empty(Outlook.Captions("Menu Bar"));
                Assert.Empty(Outlook.Captions("EasyMailTrimmer"));
            });
        }

        /// <summary>
        /// Sets the options controls found among the form's direct children and clicks OK; the
        /// returned OK becomes the DialogResult that Outlook.Run assigns to the form.
        /// </summary>
        private static DialogResult Choose(Form form, int language, bool enabled)
        {
            ((ComboBox)form.Controls.Find("cboLanguage", false)[0]).SelectedIndex = language;
            ((CheckBox)form.Controls.Find("chkEnabled", false)[0]).Checked = enabled;
            ((Button)form.Controls.Find("btnOK", false)[0]).PerformClick();
            return DialogResult.OK;
        }

        [Fact]
        public void TellAFriendOpensAComposeMail()
        {
            Outlook.Run("12.0", () =>
            {
                Outlook.Click("Menu Bar", "EasyMailTrimmer", "&Tell a Friend...");
                // Window matches on a title prefix, so any compose window whose title starts with
                // this text passes.
                Assert.NotNull(Outlook.Window("Try EasyMailTrimmer"));
            });
        }

        [Fact]
        public void ActivationIsRefusedAndBuyStaysOffered()
        {
            Outlook.Run("12.0", () =>
            {
                Outlook.Click("Menu Bar", "EasyMailTrimmer", "Product A&ctivation...");
                Assert.Contains("The product could not be activated.", Outlook.Shown);
                Assert.Contains("&Buy Now", Outlook.Captions("Menu Bar"));
                Assert.Contains("Product A&ctivation...", Outlook.Captions("Menu Bar"));
                // A refused activation writes no Activation key.
                Assert.Null(Registry.CurrentUser.OpenSubKey(PublicClass.RegistryKey + @"\Activation"));
            });
        }

        [Fact]
        public void BuyOpensThePurchasePage()
        {
            // Mono starts what it finds on PATH under the page's name: here a script that notes it.
            string folder = Path.Combine(Path.GetTempPath(), "EasyMailTrimmer.Tests.path");
            // The page address is joined under the folder as a relative path, so its parent
            // directory is created before the script is written.
            string page = Path.Combine(folder, PublicClass.BuyUrl);
            Directory.CreateDirectory(Path.GetDirectoryName(page));
            // $0 is the script's own path, so the marker lands beside it.
            File.WriteAllText(page, "#!/bin/sh\ntouch \"$0.opened\"\n");
            // A marker from an earlier run would otherwise make the test pass without a click.
            File.Delete(page + ".opened");
            Process.Start("chmod", "+x \"" + page + "\"").WaitForExit();
            // Prepending the folder lets the page's name resolve to the script.
            Environment.SetEnvironmentVariable("PATH", folder + ":" + Environment.GetEnvironmentVariable("PATH"));
            Outlook.Run("12.0", () =>
            {
                Outlook.Click("Menu Bar", "EasyMailTrimmer", "&Buy Now");
                // Each Pump takes about 100 ms, so this waits up to about 5 seconds for the script
                // to run.
                for (int i = 0; i < 50 && !File.Exists(page + ".opened"); i++) Outlook.Pump();
                Assert.True(File.Exists(page + ".opened"));
            });
        }

        [Fact]
        public void HelpOpensThePageBesideTheAddin()
        {
            Outlook.Run("12.0", () =>
            {
                Outlook.Click("Menu Bar", "EasyMailTrimmer", "&Help");
                // Help.html must be deployed beside the add-in assembly.
                Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(typeof(PublicClass).Assembly.Location), "Help.html")));
                // This Mono opens no document: it finds the page and refuses to run it as a program.
                Assert.Equal(new Win32Exception(5).Message, Outlook.Shown.Single());
            });
        }

        [Fact]
        public void AboutShowsTheVersion()
        {
            Outlook.Run("12.0", () =>
            {
                string version = null;
                // The about dialog's label is read before it is answered and closed.
                Outlook.Answer = form => { version = form.Controls.Find("lblVersion", false)[0].Text; return DialogResult.OK; };
                Outlook.Click("Menu Bar", "EasyMailTrimmer", "A&bout...");
                Assert.Equal("Version " + typeof(frmAbout).Assembly.GetName().Version, version);
            });
        }

        [Theory]
        [InlineData(DialogResult.Yes)]
        [InlineData(DialogResult.No)]
        public void ACrashMarkerOffersAReportAtStartup(DialogResult answer)
        {
            // Any string serves as the EntryID here; only its round trip through the marker and
            // the crash list is checked.
            const string original = "6f726967696e616c";
            Outlook.Run("12.0", () =>
            {
                // The marker is set before the example is loaded again, so startup finds it.
                PublicClass.SetCrashedEmailEntryID(original);
                Outlook.Answer = form => answer;
                // This second Load runs inside the first one's session, and it is this Load that
                // finds the marker and asks.
                Example.Program.Load(Outlook.SampleMail, "12.0");
                // Pumping lets the timer note and answer the startup question.
                Outlook.Pump();
                Form report = Outlook.Window("EasyMailTrimmer error report");
                if (answer == DialogResult.Yes)
                {
                    // The report text lists the attachment names with CRLF line ends.
                    Assert.Contains("Attachments: Project plan.txt\r\n", report.Controls[0].Text);
                    Assert.Equal("", PublicClass.GetCrashedEmailEntryID());
                    // After a report the marker is cleared and its ID is moved onto the crash
                    // list, so later trims skip that mail.
                    Assert.True(PublicClass.ReadCrashEmailList().ContainsKey(original));
                }
                else
                {
                    // Declining leaves no report window and keeps the marker for the next startup.
                    Assert.Null(report);
                    Assert.Equal(original, PublicClass.GetCrashedEmailEntryID());
                }
            });
        }

        [Fact]
        public void ClosingTheMainWindowRemovesTheMenuAndToolbar()
        {
            Outlook.Run("11.0", () =>
            {
                Outlook.Mail("Carol Wu").Display(false);
                // The mail window is closed first, then the main window, and Pump lets the close
                // events run before the bars are checked.
                Outlook.Window("RE: Project plan").Close();
                Outlook.Explorer.Window.Close();
                Outlook.Pump();
                Assert.Empty(Outlook.Captions("Menu Bar"));
                Assert.Empty(Outlook.Captions("EasyMailTrimmer"));
                // Unload is called directly once the main window has gone.
                Example.Program.Unload();
            });
        }
    }
}
