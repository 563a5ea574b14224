/*
 * Routing effect named TellaLor.ShadowEffect that carries a shadow color and X and Y distances to
 * platform code.
 */
using Xamarin.Forms;

namespace TellaLor.UI.View
{
    public class ShadowEffect : RoutingEffect
    {
        public Color Color { get; set; }

        public float DistanceX { get; set; }

        public float DistanceY { get; set; }


        public ShadowEffect() : base("TellaLor.ShadowEffect") { }
    }
}
