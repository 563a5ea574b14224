/*
 * Holds a column width for a chart series as a bindable property whose setter goes through the
 * SetProperty helper from TellaLor.Core, passing the backing field by reference; OnPropertyChanged
 * raises PropertyChanged with the caller's member name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TellaLor.Core;
using Xamarin.Forms;

namespace TellaLor.UI
{
    public class ColumnSeriesViewModel : INotifyPropertyChanged
    {
        #region Public Members
        double columnWidth;

        public double ColumnWidth { get => columnWidth; set => this.SetProperty(ref columnWidth, value); }
        #endregion

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
