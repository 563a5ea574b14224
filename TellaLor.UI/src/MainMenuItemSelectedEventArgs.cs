/*
 * Event data carrying the main menu item's key, fixed at construction.
 */
using System;

namespace TellaLor.UI
{
    public class MainMenuItemSelectedEventArgs : EventArgs
    {
        public MainMenuItemSelectedEventArgs(MasterDetailItem.Keys itemKey)
        {
            ItemKey = itemKey;
        }

        public MasterDetailItem.Keys ItemKey { get; }
    }
}
