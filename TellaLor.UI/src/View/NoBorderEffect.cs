using Xamarin.Forms;

namespace TellaLor.UI.View
{
    /// <summary>
    /// Effect for the Entry that gets rid of the native border
    /// </summary>
    public class NoBorderEffect : RoutingEffect
    {
        /// <summary>
        /// Each platform looks up its implementation by this name.
        /// </summary>
        public NoBorderEffect() : base("TellaLor.NoBorderEffect") { }
    }
}
