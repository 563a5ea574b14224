/*
 * Declares a routing effect that Xamarin.Forms resolves to a platform effect by the name given to
 * the base constructor, carrying a tint color whose setter goes through the SetProperty helper
 * with the backing field by reference.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TellaLor.Core;
using Xamarin.Forms;

namespace TellaLor.UI.View
{
    public class TintEffect : RoutingEffect, INotifyPropertyChanged
    {
        public TintEffect() : base("TellaLor.TintEffect")
        {
        }

        Xamarin.Forms.Color tintColor;
        public Xamarin.Forms.Color TintColor { get => tintColor; set => this .SetProperty(ref tintColor , value); }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
