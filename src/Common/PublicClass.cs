using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using EasyMailTrimmerOLAddin.Properties;
using Microsoft.Win32;
using ZenmeNex.EasyLinkMail.Active;

namespace EasyMailTrimmer.Common
{
    /// <summary>
    /// Settings and state kept under the current user's EasyMailTrimmer key, the message table, and
    /// the help and purchase pages.
    /// </summary>
    public static class PublicClass
    {
        public const string RegistryKey = @"Software\KM Sciences\EasyMailTrimmer";
        public const string BuyUrl = "http://www.kmsciences.com/buy.htm";
        private static readonly ResourceManager messages = new ResourceManager("EasyMailTrimmerOLAddin.Common.Messages", typeof(PublicClass).Assembly);

        /// <summary>
        /// The text of a message key in the chosen language.
        /// </summary>
        public static string GetMessage(string key)
        {
            return messages.GetString(key, new CultureInfo(GetCurrentCultureLanguage()));
        }

        /// <summary>
        /// The chosen language's culture name; English until another is chosen in Options.
        /// </summary>
        public static string GetCurrentCultureLanguage()
        {
            return Read("Language", "en-US");
        }

        public static void SetCurrentCultureLanguage(string language)
        {
            Write("Language", language);
        }

        public static bool GetAddinStatus()
        {
            return Read("AddinEnabled", "1") == "1";
        }

        public static void SetAddinStatus(bool enabled)
        {
            Write("AddinEnabled", enabled ? "1" : "0");
        }

        /// <summary>
        /// The EntryID of the mail whose analysis was under way when the add-in last stopped, or ""
        /// when none was.
        /// </summary>
        public static string GetCrashedEmailEntryID()
        {
            return Read("CrashedEmailEntryID", "");
        }

        public static void SetCrashedEmailEntryID(string entryId)
        {
            Write("CrashedEmailEntryID", entryId);
        }

        /// <summary>
        /// Mails reported as crashing the analysis, which trimming skips: EntryID to date reported.
        /// </summary>
        public static Dictionary<string, string> ReadCrashEmailList()
        {
            Dictionary<string, string> list = new Dictionary<string, string>();
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKey + @"\CrashEmailList"))
            {
                foreach (string entryId in key.GetValueNames())
                {
                    list[entryId] = (string)key.GetValue(entryId);
                }
            }
            return list;
        }

        public static void AddCrashEmailToCrashList(string entryId)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKey + @"\CrashEmailList"))
            {
                key.SetValue(entryId, DateTime.Now.ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Whether mails trimmed out of this kept mail's thread are on record; the key opened to
        /// tell is closed again.
        /// </summary>
        public static bool HasTrimmedEmails(string entryId)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RegistryKey + @"\TrimmedEmails\" + entryId))
            {
                return key != null;
            }
        }

        /// <summary>
        /// Whether the activation library holds a valid activation of this edition.
        /// </summary>
        public static bool CheckIsActived()
        {
            return ActiveClass.IsActived(Settings.Default.productEdition, Settings.Default.activeRegKey);
        }

        public static void OpenHelp()
        {
            Process.Start(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "Help.html"));
        }

        public static void BuyNow()
        {
            Process.Start(BuyUrl);
        }

        private static string Read(string name, string defaultValue)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKey))
            {
                return (string)key.GetValue(name, defaultValue);
            }
        }

        private static void Write(string name, string value)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistryKey))
            {
                key.SetValue(name, value);
            }
        }
    }
}
