/*
 * Image subclass whose constructor only calls the base Image constructor.
 */
using Xamarin.Forms;

namespace TellaLor.UI.View
{
    public class ImageCircle : Image
    {
        public ImageCircle() : base()
        {
        }
    }
}
