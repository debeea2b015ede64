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
        private const string TrimmedEmails = PublicClass.RegistryKey + @"\TrimmedEmails\";
        private static readonly string[] Everyone = { "Alice Chen", "Bob Li", "Carol Wu", "Dan Zhou" };

        [Fact]
        public void LoadingBuildsTheMenuAndToolbar()
        {
            Outlook.Run("12.0", () =>
            {
                Assert.Equal(new[] { "EasyMailTrimmer", "&Mail Trimmer", "&View Trimmed Emails", "&Options...", "&Tell a Friend...", "Product A&ctivation...", "&Buy Now", "&Help", "A&bout..." }, Outlook.Captions("Menu Bar"));
                Assert.Equal(new[] { "&Mail Trimmer", "&View Trimmed Emails", "&All", "In &Selected" }, Outlook.Captions("EasyMailTrimmer"));
            });
        }
    }
}
