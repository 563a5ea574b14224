using Xamarin.Forms;

namespace TellaLor.UI.View
{
    /// <summary>
    /// Resolves to the platform effect registered under "TellaLor.ScrolledEventsEffect".
    /// </summary>
    public class ScrolledEventsEffect : RoutingEffect
    {
        public ScrolledEventsEffect() : base ($"{nameof(TellaLor)}.{nameof(ScrolledEventsEffect)}")
        {
        }

    }
}
