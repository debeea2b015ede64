/*
 * Connects the add-in to Outlook and owns all of its Outlook-side user interface and its teardown.
 * The host calls OnConnection, which stores the application and add-in objects. When the add-in
 * loads after startup, OnConnection runs OnStartupComplete itself, which subscribes to main window
 * close and new window events, builds a temporary menu and a toolbar whose buttons share click
 * handlers, localizes captions, applies the activation state and offers to report a recorded
 * crashed mail. Each opened item window is tracked in m_Windows and, as a NewInspector wrapper, in
 * newInspectors. Before version 12 each wrapper adds a window toolbar; from 12 on, the ribbon XML
 * from GetCustomUI and its callbacks take that place. Teardown runs through UnInitHandler at most
 * once, from user disconnection, host shutdown or main window close.
 */
using System;
using System.Collections.Generic;
using Extensibility;
using System.Runtime.InteropServices;
using Office = Microsoft.Office.Core;
using System.Windows.Forms;
using EasyMailTrimmerOLAddin.UI;
using EasyMailTrimmer.Common;
using EasyMailTrimmer.BLL;
using System.IO;
using EasyMailTrimmer.UI;
using System.Collections;
using Microsoft.Win32;
using EasyMailTrimmerOLAddin.Common;
using EasyMailTrimmerOLAddin.Properties;
using EasyMailTrimmerOLAddin.Office1;
using ZenmeNex.EasyLinkMail.Active;
using System.Reflection;

namespace EasyMailTrimmerOLAddin
{
    /// <summary>
    /// The object for implementing an Add-in.
    /// </summary>
    [Guid("FAA524D2-ECD0-43DE-B555-B7200446BA3A"), ProgId("EasyMailTrimmerOLAddin.Connect")]
    public partial class Connect : Extensibility.IDTExtensibility2, IRibbonExtensibility
    {
        /// <summary>
        /// COM add-in object passed to OnConnection. The Options handler unloads the add-in by
        /// setting its Connect property to false, and main window close releases it.
        /// </summary>
        private Office.COMAddIn olAddInInstance;
        private Microsoft.Office.Interop.Outlook.Application olApplication;
        /// <summary>
        /// Held as ExplorerClass so the Close event can be subscribed through
        /// ExplorerEvents_Event_Close, which keeps it apart from the Close method of the same name.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.ExplorerClass olExplorer;
        /// <summary>
        /// Trim run last started from the menu. Main window close cancels its background worker,
        /// and UnInitHandler drops the reference.
        /// </summary>
        private EmailsTrimmer emailsTrimmer;
        /// <summary>
        /// Top-level popup on the active menu bar; every other menu control is added beneath it,
        /// directly or through the view popup.
        /// </summary>
        private Office.CommandBarPopup menuEMT;
        private Office.CommandBarButton menuMailTrimmer;
        private Office.CommandBarPopup menuViewTrimmedEmails;
        private Office.CommandBarButton menuViewTrimmedEmailsAll;
        private Office.CommandBarButton menuViewTrimmedEmailsSelected;
        private Office.CommandBarButton menuOption;
        private Office.CommandBarButton menuTellAFriend;
        private Office.CommandBarButton menuProductActivation;
        private Office.CommandBarButton menuBuy;
        private Office.CommandBarButton menuHelp;
        private Office.CommandBarButton menuAbout;
        /// <summary>
        /// Separate top toolbar whose buttons reuse the menu click handlers, so both places run
        /// identical code.
        /// </summary>
        private Office.CommandBar toolBar;
        private Office.CommandBarButton toolBarMailTrimmer;
        private Office.CommandBarPopup toolBarViewTrimmedEmails;
        private Office.CommandBarButton toolBarViewTrimmedEmailsAll;
        private Office.CommandBarButton toolBarViewTrimmedEmailsSelected;
        /// <summary>
        /// Kept in a field so the NewInspector subscription stays on a live wrapper for as long as
        /// the add-in runs; a local could be collected, and its events would then stop.
        /// </summary>
        private Microsoft.Office.Interop.Outlook.Inspectors inspectors;
        /// <summary>
        /// NewInspector wrappers keyed by their ID. The dictionary is created on the first opened
        /// window and emptied by the close handler and by UnInitHandler.
        /// </summary>
        private Dictionary<string, NewInspector> newInspectors;
        /// <summary>
        /// Returned by the ribbon visibility callback; false until OnStartupComplete finishes
        /// building the menus.
        /// </summary>
        private bool bshow;
        /// <summary>
        /// Returned by the ribbon enabled callback; like bshow, it stays false until
        /// OnStartupComplete has run.
        /// </summary>
        private bool bEnable;
        private IRibbonUI m_Ribbon;
        /// <summary>
        /// Re-entry guard for UnInitHandler. It is set on the first call and never reset, so later
        /// calls from shutdown, disconnection or window close return at once.
        /// </summary>
        private bool runningUnInitHandler = false;
        /// <summary>
        /// Cached activation state, read by EnableMenuByActived. It is refreshed at startup and
        /// after each activation attempt.
        /// </summary>
        private bool isActived = false;
        /// <summary>
        /// Copy of the stored crash list, reloaded by CheckCrashEmail after a report is prepared.
        /// </summary>
        private Dictionary<string, string> crashedEmailList = new Dictionary<string, string>();
        /// <summary>
        /// Item windows seen by the NewInspector handler. The ribbon click matches its control
        /// context against these by reference, and closing a window removes it.
        /// </summary>
        private List<Microsoft.Office.Interop.Outlook.Inspector> m_Windows = new List<Microsoft.Office.Interop.Outlook.Inspector>();

        /// <summary>
        /// Implements the constructor for the Add-in object.
        /// Place your initialization code within this method.
        /// </summary>
        public Connect()
        {
        }

        /// <summary>
        /// Implements the OnConnection method of the IDTExtensibility2 interface.
        /// Receives notification that the Add-in is being loaded.
        /// </summary>
        /// <param term='application'>
        /// Root object of the host application.
        /// </param>
        /// <param term='connectMode'>
        /// Describes how the Add-in is being loaded.
        /// </param>
        /// <param term='addInInst'>
        /// Object representing this Add-in.
        /// </param>
        /// <seealso class='IDTExtensibility2' />
        public void OnConnection(object application, Extensibility.ext_ConnectMode connectMode, object addInInst, ref System.Array custom)
        {
            // Exceptions are shown through ShowError instead of being passed back to the host.
            try
            {
                Application.EnableVisualStyles();
                olAddInInstance = addInInst as Microsoft.Office.Core.COMAddIn;
                // If either object has the wrong type the method returns quietly, leaving this
                // field and every later one unset and skipping startup.
                if (olAddInInstance == null) return;

                olApplication = application as Microsoft.Office.Interop.Outlook.Application;
                if (olApplication == null) return;
                // Outlook calls OnStartupComplete only for add-ins loaded during its own startup,
                // so an add-in connected later has to run it directly.
                if (connectMode == Extensibility.ext_ConnectMode.ext_cm_AfterStartup)
                {
                    OnStartupComplete(ref custom);
                }
            }
            catch (Exception ex)
            {
                EasyMailTrimmerOLAddin.Common.Utils.ShowError(ex);
            }
        }

        /// <summary>
        /// Implements the OnDisconnection method of the IDTExtensibility2 interface.
        /// Receives notification that the Add-in is being unloaded.
        /// </summary>
        /// <param term='disconnectMode'>
        /// Describes how the Add-in is being unloaded.
        /// </param>
        /// <param term='custom'>
        /// Array of parameters that are host application specific.
        /// </param>
        /// <seealso class='IDTExtensibility2' />
        public void OnDisconnection(Extensibility.ext_DisconnectMode disconnectMode, ref System.Array custom)
        {
            try
            {
                // Only a user-initiated unload tears down here. Host shutdown goes through
                // OnBeginShutdown, and main window close goes through its own handler.
                if (disconnectMode == Extensibility.ext_DisconnectMode.ext_dm_UserClosed)
                {
                    UnInitHandler();
                }
            }
            catch (Exception ex)
            {
                EasyMailTrimmerOLAddin.Common.Utils.ShowError(ex);
            }
        }

        /// <summary>
        /// Implements the OnAddInsUpdate method of the IDTExtensibility2 interface.
        /// Receives notification that the collection of Add-ins has changed.
        /// </summary>
        /// <param term='custom'>
        /// Array of parameters that are host application specific.
        /// </param>
        /// <seealso class='IDTExtensibility2' />		
        public void OnAddInsUpdate(ref System.Array custom)
        {
        }

        /// <summary>
        /// Implements the OnStartupComplete method of the IDTExtensibility2 interface.
        /// Hooks the main window and new mail windows, then builds the EasyMailTrimmer menu and
        /// toolbar.
        /// </summary>
        /// <param term='custom'>
        /// Array of parameters that are host application specific.
        /// </param>
        /// <seealso class='IDTExtensibility2' />
        public void OnStartupComplete(ref System.Array custom)
        {
            try
            {
                // The main window owns the command bars built below, and its close triggers full
                // teardown.
                olExplorer = (Microsoft.Office.Interop.Outlook.ExplorerClass)olApplication.ActiveExplorer();
                olExplorer.ExplorerEvents_Event_Close += new Microsoft.Office.Interop.Outlook.ExplorerEvents_CloseEventHandler(olExplorer_ExplorerEvents_Event_Close);
                inspectors = olApplication.Inspectors;
                inspectors.NewInspector += new Microsoft.Office.Interop.Outlook.InspectorsEvents_NewInspectorEventHandler(inspectors_NewInspector);

                // The last argument to Controls.Add marks the control temporary, so it is not kept
                // in Office's saved command bar layout and is recreated at each startup.
                menuEMT = (Office.CommandBarPopup)olExplorer.CommandBars.ActiveMenuBar.Controls.Add(Office.MsoControlType.msoControlPopup, Type.Missing, Type.Missing, Type.Missing, true);
                // Controls appear in the order they are added, so the sequence of these calls is
                // the menu order.
                menuMailTrimmer = AddButton(menuEMT.Controls, menuMailTrimmer_Click);
                menuViewTrimmedEmails = (Office.CommandBarPopup)menuEMT.Controls.Add(Office.MsoControlType.msoControlPopup, Type.Missing, Type.Missing, Type.Missing, true);
                menuViewTrimmedEmailsAll = AddButton(menuViewTrimmedEmails.Controls, menuViewTrimmedEmailsAll_Click);
                menuViewTrimmedEmailsSelected = AddButton(menuViewTrimmedEmails.Controls, menuViewTrimmedEmailsSelected_Click);
                menuOption = AddButton(menuEMT.Controls, menuOption_Click);
                menuTellAFriend = AddButton(menuEMT.Controls, menuTellAFriend_Click);
                // Activation and buy items are always added here; EnableMenuByActived hides them
                // afterwards when the product is already activated.
                menuProductActivation = AddButton(menuEMT.Controls, menuProductActivation_Click);
                menuBuy = AddButton(menuEMT.Controls, menuBuy_Click);
                menuHelp = AddButton(menuEMT.Controls, menuHelp_Click);
                menuAbout = AddButton(menuEMT.Controls, menuAbout_Click);

                // Arguments: bar name, docked at the top, not a menu bar, temporary.
                toolBar = olExplorer.CommandBars.Add("EasyMailTrimmer", Office.MsoBarPosition.msoBarTop, false, true);
                toolBarMailTrimmer = AddButton(toolBar.Controls, menuMailTrimmer_Click);
                toolBarViewTrimmedEmails = (Office.CommandBarPopup)toolBar.Controls.Add(Office.MsoControlType.msoControlPopup, Type.Missing, Type.Missing, Type.Missing, true);
                toolBarViewTrimmedEmailsAll = AddButton(toolBarViewTrimmedEmails.Controls, menuViewTrimmedEmailsAll_Click);
                toolBarViewTrimmedEmailsSelected = AddButton(toolBarViewTrimmedEmails.Controls, menuViewTrimmedEmailsSelected_Click);
                // Command bars created by Add start hidden, so the bar must be shown explicitly.
                toolBar.Visible = true;
                // Must come after every menu and toolbar control exists, since it writes captions
                // to all of them without null checks.
                ReloadAddinMenuResource();

                // Activation is read before EnableMenuByActived, which uses only the cached field.
                isActived = PublicClass.CheckIsActived();
                EnableMenuByActived();
                // The add-in is running, so Options starts from "enabled".
                PublicClass.SetAddinStatus(true);
                bshow = true;
                bEnable = true;
                // Runs last so the report prompt appears after the interface is built. An
                // exception from any earlier step skips the remaining steps, including this check,
                // and lands in the catch below.
                CheckCrashEmail();
            }
            catch (Exception ex)
            {
                EasyMailTrimmerOLAddin.Common.Utils.ShowError(ex);
            }
        }

        /// <summary>
        /// Adds a button showing the add-in's icon and caption, wired to the given click handler.
        /// </summary>
        private static Office.CommandBarButton AddButton(Office.CommandBarControls controls, Office._CommandBarButtonEvents_ClickEventHandler click)
        {
            // Created temporary like the popups and appended after the controls already in the
            // collection, since no position is given.
            Office.CommandBarButton button = (Office.CommandBarButton)controls.Add(Office.MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
            button.Style = Office.MsoButtonStyle.msoButtonIconAndCaption;
            try
            {
                button.Picture = ConvertImage.Convert(Resources.icon);
            }
            catch (NotImplementedException)
            {
                // Mono's AxHost cannot make an OLE picture; the button keeps its caption alone.
            }
            // Every caller stores the returned button in a field, and keeping that wrapper
            // referenced is what keeps this Click subscription alive.
            button.Click += click;
            return button;
        }

        /// <summary>
        /// Looks up the entry ID of a mail recorded as having crashed analysis; an empty string
        /// means nothing is pending. On Yes it opens a non-modal compose window with the crashed
        /// mail attached, records the ID in the crash list once and clears the pending ID. On No,
        /// or if any step throws, the ID stays stored and the prompt returns at the next startup.
        /// </summary>
        private void CheckCrashEmail()
        {
            string crashEmailEntryId = EasyMailTrimmer.Common.PublicClass.GetCrashedEmailEntryID();
            if (crashEmailEntryId != "")
            {
                // The prompt text is fixed English, unlike the mail fields below, which come from
                // localized messages.
                DialogResult answer = MessageBox.Show("Sorry, EasyMailTrimmer has encountered an error during analysis.  Reporting this error will help us to improve our product.  \r\nPlease make sure there is no confidential information prior to respond to the prompt below.\r\n\nDo you want to send the error emails to KM Sciences technical support?", "Prompt",
                          MessageBoxButtons.YesNo,
                          MessageBoxIcon.Question,
                          MessageBoxDefaultButton.Button1);
                if (answer == DialogResult.Yes)
                {
                    // The stored ID is trimmed before lookup. An ID that no longer resolves to a
                    // mail item makes this line throw before anything is shown, and the pending ID
                    // is kept.
                    Microsoft.Office.Interop.Outlook.MailItem crashedMail = (Microsoft.Office.Interop.Outlook.MailItem)olApplication.Session.GetItemFromID(crashEmailEntryId.Trim(), "");
                    Microsoft.Office.Interop.Outlook.MailItem newMailItem = (Microsoft.Office.Interop.Outlook.MailItem)olApplication.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem);
                    newMailItem.Subject = PublicClass.GetMessage("Message_00027");
                    newMailItem.To = PublicClass.GetMessage("Message_00028");
                    newMailItem.Body = PublicClass.GetMessage("Message_00029");
                    // Attached by value at position 1, with the crashed mail's subject as the
                    // display name.
                    newMailItem.Attachments.Add(crashedMail, Microsoft.Office.Interop.Outlook.OlAttachmentType.olByValue, 1, crashedMail.Subject);
                    // Display(false) opens the message without blocking and leaves the user to
                    // review and send it.
                    newMailItem.Display(false);
                    // The crash list is read, the ID is added only if absent, and the list is then
                    // read again so the field matches what is stored.
                    crashedEmailList = EasyMailTrimmer.Common.PublicClass.ReadCrashEmailList();
                    if (!crashedEmailList.ContainsKey(crashEmailEntryId))
                    {
                        EasyMailTrimmer.Common.PublicClass.AddCrashEmailToCrashList(crashEmailEntryId);
                    }

                    crashedEmailList = EasyMailTrimmer.Common.PublicClass.ReadCrashEmailList();
                    EasyMailTrimmer.Common.PublicClass.SetCrashedEmailEntryID("");
                }
            }
        }
        #region Outlook Event
        /// <summary>
        /// Outlook new inspector event
        /// </summary>
        /// <param name="Inspector"></param>
        private void inspectors_NewInspector(Microsoft.Office.Interop.Outlook.Inspector Inspector)
        {
            // The window is tracked only if no reference to it is already in the list, so a
            // repeated event does not add it twice.
            if (FindOutlookInspector(Inspector) == null)
            {
                m_Windows.Add(Inspector);
            }

            if (newInspectors == null)
                newInspectors = new Dictionary<string, NewInspector>();
            NewInspector newInspector = new NewInspector(Inspector);
            // Version is a string. For one beginning "11.0", the first two characters parse as 11
            // and take the toolbar path; "12.0" or "14.0" give 12 or 14 and skip it, leaving the
            // ribbon to supply the button.
            if (Convert.ToInt32(olApplication.Version.Substring(0, 2)) < 12)
            {
                // If the toolbar cannot be added, the window is not wired for close, so it is no
                // longer tracked either.
                if (!newInspector.AddToolbar())
                {
                    m_Windows.Remove(Inspector);
                    return;
                }
            }
            // On version 12 and later every window reaches this point; earlier windows reach it
            // only after their toolbar was added.
            newInspector.CloseInspectorEventHandler +=
            new EventHandler<CloseInspectorEventArg>(newInspector_CloseInspectorEventHandler);

            // If the ID is already present, the earlier wrapper stays in the dictionary and the
            // new one is not stored.
            if (!newInspectors.ContainsKey(newInspector.ID))
                newInspectors.Add(newInspector.ID, newInspector);
        }

        /// <summary>
        /// Ribbon view trimmed emails button click event
        /// </summary>
        /// <param name="control"></param>
        public void mailToolbarViewTrimmedEmails_Click(IRibbonControl control)
        {
            // Ribbon callback for the button in mail windows. Context is the window hosting the
            // ribbon. A window not found in m_Windows, including any after teardown, makes the
            // click do nothing.
            Microsoft.Office.Interop.Outlook.Inspector inspector = FindOutlookInspector(control.Context);
            if (inspector != null)
            {
                try
                {
                    Microsoft.Office.Interop.Outlook.MailItem mailItem =
                        inspector.CurrentItem as Microsoft.Office.Interop.Outlook.MailItem;
                    // An unsaved compose item has no EntryID yet. Such an item, and a mail without
                    // trimmed emails, both get the informational message instead of the form.
                    if (mailItem.EntryID == null || mailItem.EntryID == "" || !EasyMailTrimmer.Common.PublicClass.HasTrimmedEmails(mailItem.EntryID))
                    {
                        MessageBox.Show(EasyMailTrimmerOLAddin.Common.Utils.GetMessage("Message_00003"), "EasyMailTrimmer", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    }
                    else
                    {
                        // Simple view listing only this mail's trimmed emails, shown non-modally.
                        frmTrimmedEmails frmTrimmed = new frmTrimmedEmails(mailItem.EntryID, frmTrimmedEmails.ViewMode.simpleview);
                        frmTrimmed.Show();
                    }
                }
                catch
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// find window
        /// </summary>
        /// <param name="window"></param>
        private Microsoft.Office.Interop.Outlook.Inspector FindOutlookInspector(object window)
        {
            // Linear scan in which == compares the identity of the wrapper references, not window
            // contents. Returns null when nothing matches or after teardown has set m_Windows to
            // null.
            if (m_Windows != null)
            {
                foreach (Microsoft.Office.Interop.Outlook.Inspector crtInspector in m_Windows)
                {
                    if (crtInspector == window)
                    {
                        return crtInspector;
                    }
                }
                return null;
            }
            else
                return null;
        }

        void newInspector_CloseInspectorEventHandler(object sender, CloseInspectorEventArg e)
        {
            // Runs when a tracked window closes. Each removal sits in its own try, so one failure
            // does not stop the others. The window leaves m_Windows, the wrapper stored under e.ID
            // removes its toolbar, and the entry is dropped. A missing key makes the indexer
            // throw, which is swallowed, while Remove just returns false. After UnInitHandler both
            // collections are null and nothing happens.
            try
            {
                if (m_Windows != null)
                {
                    try
                    {
                        NewInspector inspector = (NewInspector)sender;
                        m_Windows.Remove(inspector.Inspector);
                    }
                    catch { }
                }

                if (newInspectors != null)
                {
                    try
                    {
                        NewInspector ns = newInspectors[e.ID];
                        ns.RemoveToolbar();
                    }
                    catch { }
                    newInspectors.Remove(e.ID);
                }
            }
            catch { }
        }

        private void olExplorer_ExplorerEvents_Event_Close()
        {
            // Cancels a running trim, tears the interface down, then fully releases the COM
            // objects held in fields and nulls each field, since DisposeObject cannot clear a
            // caller's variable.
            try
            {
                // A trim may never have been started from the menu, so the reference can be null.
                if (emailsTrimmer != null)
                    emailsTrimmer.CancelBackgroundWorker();
                UnInitHandler();

                DisposeObject(inspectors);
                DisposeObject(olExplorer);
                DisposeObject(olApplication);
                DisposeObject(olAddInInstance);
                inspectors = null;
                olExplorer = null;
                olApplication = null;
                olAddInInstance = null;
            }
            catch (Exception ex)
            {
                EasyMailTrimmerOLAddin.Common.Utils.ShowError(ex);
            }
        }
        #endregion

        public void OnBeginShutdown(ref System.Array custom)
        {
            // Host shutdown path into the same one-time teardown.
            UnInitHandler();
        }

        private void UnInitHandler()
        {
            // Removes every command bar control, untracks all windows and drops the ribbon. A
            // SystemException escaping the inner steps is rethrown. The finally block forces a
            // garbage collection and waits for finalizers every time, even on the early return
            // taken when the guard is already set, so unreachable wrappers are finalized before
            // the method returns.
            try
            {
                try
                {
                    if (runningUnInitHandler)
                        return;
                    runningUnInitHandler = true;
                    // Each control is deleted in its own try, and its field is nulled only when
                    // Delete succeeds, so one failing control does not stop the rest. Toolbar
                    // controls go first, then the toolbar itself, then the menu items and finally
                    // the top popup.
                    if (toolBarMailTrimmer != null)
                    {
                        try
                        {
                            toolBarMailTrimmer.Delete(true);
                            toolBarMailTrimmer = null;
                        }
                        catch
                        {
                        }
                    }
                    if (toolBarViewTrimmedEmails != null)
                    {
                        try
                        {
                            toolBarViewTrimmedEmails.Delete(true);
                            toolBarViewTrimmedEmails = null;
                        }
                        catch
                        {
                        }
                    }
                    if (toolBarViewTrimmedEmailsAll != null)
                    {
                        try
                        {
                            toolBarViewTrimmedEmailsAll.Delete(true);
                            toolBarViewTrimmedEmailsAll = null;
                        }
                        catch
                        {
                        }
                    }
                    if (toolBarViewTrimmedEmailsSelected != null)
                    {
                        try
                        {
                            toolBarViewTrimmedEmailsSelected.Delete(true);
                            toolBarViewTrimmedEmailsSelected = null;
                        }
                        catch
                        {
                        }
                    }
                    if (toolBar != null)
                    {
                        try
                        {
                            toolBar.Delete();
                            toolBar = null;
                        }
                        catch
                        {
                        }
                    }
                    if (menuMailTrimmer != null)
                    {
                        try
                        {
                            menuMailTrimmer.Delete(true);
                            menuMailTrimmer = null;
                        }
                        catch
                        {
                        }
                    }
                    if (menuViewTrimmedEmails != null)
                    {
                        try
                        {
                            menuViewTrimmedEmails.Delete(true);
                            menuViewTrimmedEmails = null;
                        }
                        catch
                        {
                        }
                    }
                    if (menuViewTrimmedEmailsAll != null)
                    {
                        try
                        {
                            menuViewTrimmedEmailsAll.Delete(true);
                            menuViewTrimmedEmailsAll = null;
                        }
                        catch
                        {
                        }
                    }
                    if (menuViewTrimmedEmailsSelected != null)
                    {
                        try
                        {
                            menuViewTrimmedEmailsSelected.Delete(true);
                            menuViewTrimmedEmailsSelected = null;
                        }
                        catch
                        {
                        }
                    }
                    if (menuOption != null)
                    {
                        try
                        {
                            menuOption.Delete(true);
                            menuOption = null;
                        }
                        catch
                        {
                        }
                    }
                    if (menuTellAFriend != null)
                    {
                        try
                        {
                            menuTellAFriend.Delete(true);
                            menuTellAFriend = null;
                        }
                        catch
                        {
                        }
                    }
                    if (menuBuy != null)
                    {
                        try
                        {
                            menuBuy.Delete(true);
                            menuBuy = null;
                        }
                        catch
                        {
                        }
                    }
                    if (menuProductActivation != null)
                    {
                        try
                        {
                            menuProductActivation.Delete(true);
                            menuProductActivation = null;
                        }
                        catch
                        {
                        }
                    }

                    if (menuHelp != null)
                    {
                        try
                        {
                            menuHelp.Delete(true);
                            menuHelp = null;
                        }
                        catch
                        {
                        }
                    }
                    if (menuAbout != null)
                    {
                        try
                        {
                            menuAbout.Delete(true);
                            menuAbout = null;
                        }
                        catch
                        {
                        }
                    }
                    if (menuEMT != null)
                    {
                        try
                        {
                            menuEMT.Delete(true);
                            menuEMT = null;
                        }
                        catch
                        {
                        }
                    }

                    try
                    {
                        emailsTrimmer = null;
                    }
                    catch
                    {
                    }

                    try
                    {
                        if (newInspectors != null)
                        {
                            // Iterates over a copied list because removing entries from a
                            // Dictionary while enumerating it directly would throw
                            // InvalidOperationException.
                            foreach (KeyValuePair<string, NewInspector> newInspector in new List<KeyValuePair<string, NewInspector>>(newInspectors))
                            {
                                try
                                {
                                    // A failed toolbar removal is swallowed so the entry is still
                                    // dropped.
                                    newInspector.Value.RemoveToolbar();
                                }
                                catch { }
                                newInspectors.Remove(newInspector.Value.ID);
                            }
                        }
                        DisposeObject(inspectors);
                        try
                        {
                            // When no window was ever opened, newInspectors is still null here.
                            // The resulting exception is swallowed and the field is set to null
                            // anyway.
                            newInspectors.Clear();
                        }
                        catch { }
                        newInspectors = null;
                    }
                    catch { }

                    try
                    {
                        try
                        {
                            m_Windows.Clear();
                        }
                        catch { }
                        // With m_Windows null, FindOutlookInspector and the close handler do
                        // nothing afterwards.
                        m_Windows = null;
                    }
                    catch { }
                    try
                    {
                        m_Ribbon = null;
                    }
                    catch { }
                }
                catch (SystemException ex)
                {
                    throw ex;
                }
            }
            finally
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }
        }
        /// <summary>
        /// Releases every runtime reference to a COM object so its unmanaged memory is freed.
        /// </summary>
        /// <param name="obj"></param>
        public static void DisposeObject(object obj)
        {
            // ReleaseComObject returns the wrapper's remaining count, so the loop calls it until
            // the count reaches zero. A first return of 2 leads to two more calls, giving 1 and
            // then 0. Afterwards the wrapper is detached from its COM object for every holder.
            // Null is ignored, and setting obj to null only clears the parameter, so callers must
            // null their own fields.
            try
            {
                try
                {
                    if (obj == null) return;
                    int index = Marshal.ReleaseComObject(obj);
                    while (index > 0)
                    {
                        index = Marshal.ReleaseComObject(obj);
                    }
                }
                catch
                {
                    throw;
                }
            }
            finally
            {
                obj = null;
            }
        }

        #region Ribbon
        /// <summary>
        /// Product Activation
        /// </summary>
        /// <param name="Ctrl"></param>
        /// <param name="CancelDefault"></param>
        private void menuProductActivation_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                // The product library path joins the folder holding this assembly with a settings
                // value; the edition and registry key also come from settings.
                string productDLL = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + @"\" + Settings.Default.productDLL;
                string productEdition = Settings.Default.productEdition;
                string activeRegKey = Settings.Default.activeRegKey;
                ActiveClass.ActiveProduct(productDLL, productEdition, activeRegKey);
                // Activation is re-read after the attempt. Only a successful one hides the
                // activation and buy items; a still-inactive result leaves the menu as it was.
                isActived = PublicClass.CheckIsActived();
                if (isActived)
                {
                    EnableMenuByActived();
                    Application.DoEvents();
                }
            }
            catch (Exception ex)
            {
                EasyMailTrimmerOLAddin.Common.Utils.ShowError(ex);
            }

        }

        /// <summary>
        /// mail trimmer
        /// </summary>
        /// <param name="Ctrl"></param>
        /// <param name="CancelDefault"></param>
        private void menuMailTrimmer_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                // The static end flag works as a single-run gate. While it is false a click
                // returns without doing anything, and it is set false here before the new run
                // starts.
                if (!EmailsTrimmer.end) return;
                EmailsTrimmer.end = false;
                emailsTrimmer = new EmailsTrimmer();
                // The user's temp folder is passed as the working location.
                emailsTrimmer.TrimEmail(Path.GetTempPath(), true);
            }
            catch (Exception ex)
            {
                EasyMailTrimmerOLAddin.Common.Utils.ShowError(ex);
            }
        }

        /// <summary>
        /// View All Trimmed Emails
        /// </summary>
        /// <param name="Ctrl"></param>
        /// <param name="CancelDefault"></param>
        private void menuViewTrimmedEmailsAll_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                frmTrimmedEmails frmTrimmed = new frmTrimmedEmails();
                frmTrimmed.Show();
            }
            catch (Exception ex)
            {
                EasyMailTrimmerOLAddin.Common.Utils.ShowError(ex);
            }
        }

        /// <summary>
        /// View Trimmed Emails In Selected
        /// </summary>
        /// <param name="Ctrl"></param>
        /// <param name="CancelDefault"></param>
        private void menuViewTrimmedEmailsSelected_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                // Collects the EntryIDs of the MailItems in the main window's current selection
                // and skips other item types. The progress form is shown with a wait cursor, and
                // DoEvents lets it paint before the loop. The finally block restores the cursor
                // and closes the form even if enumeration throws; in that case the outer catch
                // reports the error and no results form opens.
                ArrayList entryIds = new ArrayList();
                using (frmPrepareDataProgressbar frmProgressbar = new frmPrepareDataProgressbar())
                {
                    try
                    {
                        frmProgressbar.Show();
                        frmProgressbar.Cursor = Cursors.WaitCursor;
                        Application.DoEvents();
                        foreach (object obj in this.olApplication.ActiveExplorer().Selection)
                        {
                            if (obj is Microsoft.Office.Interop.Outlook.MailItem)
                            {
                                entryIds.Add(((Microsoft.Office.Interop.Outlook.MailItem)obj).EntryID);
                            }
                        }
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        frmProgressbar.Cursor = Cursors.Default;
                        frmProgressbar.Close();
                    }

                    // entryIds is never null at this point, so the form always opens, even when the
                    // selection contains no mail.
                    if (entryIds != null)
                    {
                        frmTrimmedEmails frmTrimmed = new frmTrimmedEmails(entryIds);
                        frmTrimmed.Show();
                    }
                }
            }
            catch (Exception ex)
            {
                EasyMailTrimmerOLAddin.Common.Utils.ShowError(ex);
            }
        }

        /// <summary>
        /// about
        /// </summary>
        /// <param name="Ctrl"></param>
        /// <param name="CancelDefault"></param>
        private void menuAbout_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                frmAbout about = new frmAbout();
                about.Show(true, EasyMailTrimmerOLAddin.Common.Utils.GetVersion());
            }
            catch (Exception ex)
            {
                EasyMailTrimmerOLAddin.Common.Utils.ShowError(ex);
            }

        }

        /// <summary>
        /// help
        /// </summary>
        /// <param name="Ctrl"></param>
        /// <param name="CancelDefault"></param>
        private void menuHelp_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                PublicClass.OpenHelp();
            }
            catch (Exception ex)
            {
                EasyMailTrimmerOLAddin.Common.Utils.ShowError(ex);
            }
        }

        /// <summary>
        /// buy
        /// </summary>
        /// <param name="Ctrl"></param>
        /// <param name="CancelDefault"></param>
        private void menuBuy_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                PublicClass.BuyNow();
            }
            catch (Exception ex)
            {
                EasyMailTrimmerOLAddin.Common.Utils.ShowError(ex);
            }

        }

        /// <summary>
        /// Send email to Friend
        /// </summary>
        /// <param name="Ctrl"></param>
        /// <param name="CancelDefault"></param>
        private void menuTellAFriend_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                // Builds a compose window with a localized subject and HTML body, opened without
                // blocking and left for the user to address and send.
                string strMessage = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("tellAFriend");
                Microsoft.Office.Interop.Outlook.MailItem mailItem = olApplication.CreateItem(Microsoft.Office.Interop.Outlook.OlItemType.olMailItem) as Microsoft.Office.Interop.Outlook.MailItem;
                mailItem.Subject = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("tellFriendSubject");
                mailItem.HTMLBody = strMessage;
                mailItem.Display(false);
            }
            catch (Exception ex)
            {
                EasyMailTrimmerOLAddin.Common.Utils.ShowError(ex);
            }
        }

        /// <summary>
        /// option
        /// </summary>
        /// <param name="Ctrl"></param>
        /// <param name="CancelDefault"></param>
        private void menuOption_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                // The language is captured before the modal Options dialog so that a change made
                // in the dialog can be detected afterwards.
                string lastLan = PublicClass.GetCurrentCultureLanguage();
                frmOptions options = new frmOptions();
                options.ShowDialog();
                // If Options left the add-in disabled, clearing Connect unloads it through Outlook
                // and the caption reload is skipped.
                if (!PublicClass.GetAddinStatus())
                {
                    olAddInInstance.Connect= false;
                    return;
                }
                // Captions are rebuilt only when the language actually changed.
                if (lastLan != PublicClass.GetCurrentCultureLanguage())
                {
                    ReloadAddinMenuResource();
                }
            }
            catch (Exception ex)
            {
                EasyMailTrimmerOLAddin.Common.Utils.ShowError(ex);
            }

        }

        private void EnableMenuByActived()
        {
            // Only the menu carries activation and buy items, so only these are toggled: shown
            // while inactive, hidden once activated. Needs the menu fields set by
            // OnStartupComplete.
            menuProductActivation.Visible = !isActived;
            menuBuy.Visible = !isActived;
        }

        private void ReloadAddinMenuResource()
        {
            // Each caption and tooltip comes from a localized message looked up by key. Toolbar
            // buttons reuse the keys of their menu counterparts so both show the same text. Called
            // at startup and after a language change in Options, and every control must already
            // exist.
            menuEMT.Caption = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuEMT");
            menuMailTrimmer.Caption = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuMailTrimmer");
            menuMailTrimmer.TooltipText = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuMailTrimmer");
            menuViewTrimmedEmails.Caption = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuViewTrimmedEmails");
            menuViewTrimmedEmails.TooltipText = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuViewTrimmedEmails");
            menuViewTrimmedEmailsAll.Caption = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuViewTrimmedEmailsAll");
            menuViewTrimmedEmailsAll.TooltipText = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuViewTrimmedEmailsAll");
            menuViewTrimmedEmailsSelected.Caption = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuViewTrimmedEmailsSelected");
            menuViewTrimmedEmailsSelected.TooltipText = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuViewTrimmedEmailsSelected");
            menuOption.Caption = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuOption");
            menuOption.TooltipText = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuOption");
            menuTellAFriend.Caption = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuTellAFriend");
            menuTellAFriend.TooltipText = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuTellAFriend");
            menuBuy.Caption = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuBuy");
            menuBuy.TooltipText = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuBuy");
            menuProductActivation.Caption = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuProductActivation");
            menuProductActivation.TooltipText = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuProductActivation");
            menuHelp.Caption = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuHelp");
            menuHelp.TooltipText = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuHelp");
            menuAbout.Caption = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuAbout");
            menuAbout.TooltipText = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuAbout");

            toolBar.NameLocal = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("toolBar");
            toolBarMailTrimmer.Caption = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuMailTrimmer");
           toolBarMailTrimmer.TooltipText = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuMailTrimmer");
            toolBarViewTrimmedEmails.Caption = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuViewTrimmedEmails");
            toolBarViewTrimmedEmails.TooltipText = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuViewTrimmedEmails");
            toolBarViewTrimmedEmailsAll.Caption = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuViewTrimmedEmailsAll");
            toolBarViewTrimmedEmailsAll.TooltipText = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuViewTrimmedEmailsAll");
            toolBarViewTrimmedEmailsSelected.Caption = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuViewTrimmedEmailsSelected");
            toolBarViewTrimmedEmailsSelected.TooltipText = EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuViewTrimmedEmailsSelected");
        }
        #endregion

        #region IRibbonExtensibility members

        public string GetCustomUI(string ribbonID)
        {
            // Office asks for ribbon XML per ribbon ID. Only mail read and compose windows get
            // any; every other ID, or a host below version 12, gets an empty string. Reads
            // olApplication, so it depends on OnConnection having stored it.
            if ((ribbonID == "Microsoft.Outlook.Mail.Read") || (ribbonID == "Microsoft.Outlook.Mail.Compose"))
            {
                string sRibbonXml = "";
                if (Convert.ToInt32(olApplication.Version.Substring(0, 2)) >= 12)
                {
                    sRibbonXml = Resources.RibbonX;
                    // The placeholder is replaced by the localized label, then every & in the
                    // whole XML is removed, so a label such as "&View" ends up as "View".
                    sRibbonXml = sRibbonXml.Replace("menuViewTrimmedEmailsInMail", EasyMailTrimmerOLAddin.Common.Utils.GetMessage("menuViewTrimmedEmailsInMail")).Replace("&", "");
                }
                return sRibbonXml;
            }
            else
                return string.Empty;
        }

        public void OnLoadCustomUI(IRibbonUI ribbon)
        {
            // Ribbon object kept for the add-in's lifetime; UnInitHandler clears it.
            this.m_Ribbon = ribbon;
        }

        #endregion

        #region Callbacks
        public object OnLoadCustomImage(string imageId)
        {
           // The imageId from the ribbon XML is used directly as a resource name, and an unknown
           // name yields null from ResourceManager.GetObject.
           return EasyMailTrimmerOLAddin.Properties.Resources.ResourceManager.GetObject(imageId);
        }
        public bool IsCustomTabVisible(IRibbonControl control)
        {
            // Both callbacks report the flags set at the end of OnStartupComplete, so before then
            // the custom ribbon items report hidden and disabled.
            return bshow;
        }

        public bool IsCustomEnabled(IRibbonControl control)
        {
            return bEnable;
        }
        #endregion
    }
}
