/*
 * Wraps one Outlook inspector window and gives it a fresh GUID identifier. It subscribes to the
 * window's close event so that closing the window raises CloseInspectorEventHandler with that
 * identifier. AddToolbar puts a named top bar with two buttons into the window. Each button opens
 * frmTrimmedEmails for the current mail item, in email-only or attachment-only mode, or shows an
 * information message when the item has no EntryID or nothing trimmed. RemoveToolbar deletes the
 * bar by the same name.
 */
using System;
using Office = Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;
using System.Windows.Forms;
using EasyMailTrimmerOLAddin.Common;
using EasyMailTrimmer.UI;
using Microsoft.Win32;

namespace EasyMailTrimmerOLAddin
{
    class NewInspector
    {
        /// <summary>
        /// Same window as m_inspector, cast to the class type; it is used for the close event, the
        /// command bars and the current item.
        /// </summary>
        private Outlook.InspectorClass olInspector = null;
        private Microsoft.Office.Core.CommandBar mailToolbar = null;
        private Microsoft.Office.Core.CommandBarButton mailToolbarViewTrimmedEmails = null;
        private Microsoft.Office.Core.CommandBarButton mailToolbarViewTrimmedAttachments = null;
        /// <summary>
        /// Generated here, not taken from Outlook, so subscribers can tell which wrapper raised the
        /// close.
        /// </summary>
        private String id;
        private Microsoft.Office.Interop.Outlook.Inspector m_inspector;
        public event EventHandler<CloseInspectorEventArg> CloseInspectorEventHandler;

        public Microsoft.Office.Interop.Outlook.Inspector Inspector
        {
            get
            {
                return m_inspector;
            }
        }

        public String ID
        {
            get { return id; }
        }

        public NewInspector(Microsoft.Office.Interop.Outlook.Inspector Inspector)
        {
            id = Guid.NewGuid().ToString();
            m_inspector = Inspector;
            // The cast throws if the passed inspector is not an InspectorClass, so construction
            // fails before any event is wired.
            olInspector = (Outlook.InspectorClass)Inspector;
            olInspector.InspectorEvents_Event_Close += new Outlook.InspectorEvents_CloseEventHandler(olInspector_InspectorEvents_Event_Close);
        }

        /// <summary>
        /// Adds the "ViewTrimmedEmails" bar with its two buttons; false when the window has no
        /// room for it.
        /// </summary>
        public bool AddToolbar()
        {
            try
            {
                // The bar is added at the top and is not a menu bar; the last argument marks it
                // temporary, so Office does not persist it. A failure at any later step also
                // returns false.
                mailToolbar = olInspector.CommandBars.Add("ViewTrimmedEmails", MsoBarPosition.msoBarTop, false, true);
                // Type.Missing leaves the control id, parameter and position at their defaults;
                // the final true makes the button temporary like its bar.
                mailToolbarViewTrimmedEmails = (CommandBarButton)mailToolbar.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
                mailToolbarViewTrimmedEmails.Caption = Utils.GetMessage("menuViewTrimmedEmailsInMail");
                // The button is kept in a field, so the object carrying this Click subscription
                // stays referenced as long as the wrapper.
                mailToolbarViewTrimmedEmails.Click += new _CommandBarButtonEvents_ClickEventHandler(mailToolbarViewTrimmedEmails_Click);
                mailToolbarViewTrimmedAttachments = (CommandBarButton)mailToolbar.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, Type.Missing, true);
                mailToolbarViewTrimmedAttachments.Caption = Utils.GetMessage("mailToolbarViewTrimmedAttachments");
                mailToolbarViewTrimmedAttachments.Click += new _CommandBarButtonEvents_ClickEventHandler(mailToolbarViewTrimmedAttachments_Click);
                mailToolbar.Visible = true;
                return true;
            }
            catch
            {
                return false;
            }
        }


        private void olInspector_InspectorEvents_Event_Close()
        {
            // The event arguments carry this wrapper's GUID.
            OnCloseInspectorRaised(new CloseInspectorEventArg(this.id));
        }

        protected void OnCloseInspectorRaised(CloseInspectorEventArg e)
        {
            try
            {
                // Copying the delegate to a local means a subscriber removing itself after the
                // null check cannot make the call hit null.
                EventHandler<CloseInspectorEventArg> handler = CloseInspectorEventHandler;
                if (handler != null) handler(this, e);
            }
            catch
            {
                // A bare throw rethrows the exception unchanged with its original stack.
                throw;
            }
        }

        public void RemoveToolbar()
        {
            try
            {
                // The bar is looked up by the name used in AddToolbar. Any failure, such as the
                // bar being absent, is swallowed.
                olInspector.CommandBars["ViewTrimmedEmails"].Delete();
            }
            catch
            {
            }
        }

        private void mailToolbarViewTrimmedEmails_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                MailItem mailItem = olInspector.CurrentItem as MailItem;
                // An empty EntryID, as on an item not yet saved, short-circuits to the message
                // branch without calling HasTrimmedEmails.
                if (!string.IsNullOrEmpty(mailItem.EntryID) && EasyMailTrimmer.Common.PublicClass.HasTrimmedEmails(mailItem.EntryID))
                {
                    frmTrimmedEmails frmTrimmed = new frmTrimmedEmails(mailItem.EntryID, frmTrimmedEmails.ViewMode.EmailOnly);
                    // Show opens the form modelessly, so the mail window stays usable.
                    frmTrimmed.Show();
                }
                else
                {
                    MessageBox.Show(Utils.GetMessage("Message_00003"), "EasyMailTrimmer", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch
            {
                throw;
            }
        }

        private void mailToolbarViewTrimmedAttachments_Click(Microsoft.Office.Core.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            try
            {
                MailItem mailItem = olInspector.CurrentItem as MailItem;
                // Uses the same check as the email button; only the view mode passed below
                // differs.
                if (!string.IsNullOrEmpty(mailItem.EntryID) && EasyMailTrimmer.Common.PublicClass.HasTrimmedEmails(mailItem.EntryID))
                {
                    frmTrimmedEmails frmTrimmed = new frmTrimmedEmails(mailItem.EntryID, frmTrimmedEmails.ViewMode.AttachmentOnly);
                    frmTrimmed.Show();
                }
                else
                {
                    MessageBox.Show(Utils.GetMessage("Message_00003"), "EasyMailTrimmer", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch
            {
                throw;
            }
        }
    }
}
