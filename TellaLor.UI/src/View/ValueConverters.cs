/*
 * Holds two binding converters: one picks a named style from FeaturedActivityStyle according to a
 * bool, and the other maps an int to a bool and back.
 */
using System;
using Xamarin.Forms;

namespace TellaLor.UI.View
{
    public class FeaturedActivityButtonStyleConverter : IValueConverter
    {
        public object Convert(object joined, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A new style object is created on every conversion.
            var styles = new Styles.FeaturedActivityStyle();

            // The cast requires a boxed bool, so null or any other type throws. For example, true
            // selects JoinedFeaturedActivityButtonStyle.
            if (!(bool)joined)
            {
                return styles.Get<Style>("UnjoinedFeaturedActivityButtonStyle");
            }
            else
            {
                return styles.Get<Style>("JoinedFeaturedActivityButtonStyle");
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Always throws, so this converter works only in one-way bindings.
            throw new NotImplementedException("two way binding not applicable. don't use.");
        }
    }
    
    public class IntToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Any nonzero value, negative ones included, becomes true.
            return (int)value != 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The round trip loses the count: 5 becomes true and then 1.
            return (bool)value ? 1 : 0;
        }
    }

}
