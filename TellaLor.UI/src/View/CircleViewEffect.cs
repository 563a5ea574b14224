using Xamarin.Forms;

namespace TellaLor.UI.View {
    /// <summary>
    /// The platform renderer resolves this effect by the "TellaLor.CircleViewEffect" name.
    /// </summary>
    public class CircleViewEffect : RoutingEffect {

        public double Radius { get; set; }
        public bool Active { get; set; }
        public Color ActiveColor { get; set; }
        public Color InactiveColor { get; set; }

        public CircleViewEffect() : base("TellaLor.CircleViewEffect") { }

    }

}
