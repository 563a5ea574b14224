/*
 * Routing effect that carries a corner radius to platform code registered as
 * TellaLor.CornerRadiusEffect.
 */
using Xamarin.Forms;

namespace TellaLor.UI.View
{
    public class CornerRadiusEffect : RoutingEffect
    {
        public float Radius { get; set; }

        public CornerRadiusEffect() : base("TellaLor.CornerRadiusEffect") { }
    }
}
