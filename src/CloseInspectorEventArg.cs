/*
 * Carries the identifier of a closing inspector wrapper to subscribers of its close event.
 */
using System;

namespace EasyMailTrimmerOLAddin
{
    class CloseInspectorEventArg : EventArgs
    {
        private readonly String id;

        public CloseInspectorEventArg(String itemID)
        {
            this.id = itemID;
        }

        public String ID
        {
            get { return id; }
        }
    }
}
