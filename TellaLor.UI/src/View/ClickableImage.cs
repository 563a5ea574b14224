/*
 * Turns an Image into a tappable control by attaching a tap gesture recognizer that re-raises each
 * tap as a Clicked event.
 */
using System;
using Xamarin.Forms;

namespace TellaLor.UI.View
{
	public class ClickableImage : Image
	{
		public event EventHandler Clicked;

		public ClickableImage()
		{
			var tapRecognizer = new TapGestureRecognizer();
			tapRecognizer.Tapped += TapRecognizer_Tapped;
			GestureRecognizers.Add(tapRecognizer);

		}

		protected virtual void TapRecognizer_Tapped(object sender, EventArgs e)
		{
			Clicked?.Invoke(this, EventArgs.Empty);
		}

	}
}
