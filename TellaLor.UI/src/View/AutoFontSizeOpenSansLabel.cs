/*
 * Label subclass of OpenSansLabel whose constructor only calls the base one.
 */
namespace TellaLor.UI.View
{
    public class AutoFontSizeOpenSansLabel : OpenSansLabel
    {
        public AutoFontSizeOpenSansLabel() : base()
        {
        }
    }
}
