using System;

namespace TellaLor.UI
{
    /// <summary>
    /// Menu entry for the ask-for-feedback cell; ResetUI sends the cell back to its first question.
    /// </summary>
    public class AskFeedbackMasterDetailItem : MasterDetailItem
    {
        public event Action ResetUIHandler;

        public void ResetUI() => ResetUIHandler?.Invoke();
    }
}
