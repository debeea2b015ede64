// The host's part, which Outlook plays for the real add-in: starts the stand-in Outlook, loads the
// add-in into it as Outlook loads a COM add-in at startup, and unloads it after the main window closed.
// Arguments: the mail folder (default stubs/mail) and the Outlook version (11.0 or 12.0, the default).
using System;
using EasyMailTrimmerOLAddin;
using Extensibility;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;

namespace Example
{
    public static class Program
    {
        private static Connect addIn;
        private static COMAddIn comAddIn;

        [STAThread]
        public static void Main(string[] args)
        {
            Load(args.Length > 0 ? args[0] : "stubs/mail", args.Length > 1 ? args[1] : "12.0");
            System.Windows.Forms.Application.Run(((ExplorerClass)new Application().ActiveExplorer()).Window);
            Unload();
        }

        public static void Load(string mailFolder, string version)
        {
            Application application = Application.Start(mailFolder, version);
            addIn = new Connect();
            comAddIn = new COMAddIn(addIn);
            Array custom = new object[0];
            addIn.OnConnection(application, ext_ConnectMode.ext_cm_Startup, comAddIn, ref custom);
            addIn.OnStartupComplete(ref custom);
        }

        /// <summary>
        /// Once the main window has closed and its Close event has run; an add-in the user
        /// unloaded is left alone.
        /// </summary>
        public static void Unload()
        {
            if (!comAddIn.Connect) return;
            Array custom = new object[0];
            addIn.OnBeginShutdown(ref custom);
            addIn.OnDisconnection(ext_DisconnectMode.ext_dm_HostShutdown, ref custom);
        }
    }
}
