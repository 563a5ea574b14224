/*
 * Routing effect that resolves to the platform effect registered as
 * TellaLor.CarouselViewRemoveScrollBarEffect.
 */
using Xamarin.Forms;

namespace TellaLor.UI.View
{
    public class CarouselViewRemoveScrollBarEffect : RoutingEffect
    {
        public CarouselViewRemoveScrollBarEffect() : base("TellaLor.CarouselViewRemoveScrollBarEffect")
        {

        }
    }
}
