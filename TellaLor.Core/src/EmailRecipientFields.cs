namespace TellaLor.Core
{
    //numbering matches the way they are displayed in the table cells
    public enum EmailRecipientFields { To = 0, Cc = 1, Bcc = 2 }
}
