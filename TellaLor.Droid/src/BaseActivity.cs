using Android.Support.V7.App;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Landedor.ApiClient;

namespace TellaLor.Droid
{
    /// <summary>
    /// Base of the app's own native screens: the logger, a loading indicator over the screen and
    /// the keyboard.
    /// </summary>
    public class BaseActivity : AppCompatActivity
    {
        /// <summary>
        /// Set when a screen hands over to the main screen before its data has loaded; the web view
        /// clears it once the sign-in page is there.
        /// </summary>
        public static bool ShowLoadingSpinner { get; set; }

        public ILoggerManager Logger { get; set; }

        ProgressBar loadingIndicator;

        public void ShowLoadingIndicator()
        {
            if (loadingIndicator == null)
            {
                loadingIndicator = new ProgressBar(this);
                FindViewById<ViewGroup>(Android.Resource.Id.Content).AddView(loadingIndicator);
            }
            loadingIndicator.Visibility = ViewStates.Visible;
        }

        public void HideLoadingIndicator()
        {
            if (loadingIndicator != null)
            {
                loadingIndicator.Visibility = ViewStates.Gone;
            }
        }

        public void HideKeyboard()
        {
            var inputMethodManager = (InputMethodManager)GetSystemService(InputMethodService);
            inputMethodManager.HideSoftInputFromWindow(FindViewById(Android.Resource.Id.Content).WindowToken, HideSoftInputFlags.None);
        }

        public void ShowKeyboard(View view)
        {
            view.RequestFocus();
            var inputMethodManager = (InputMethodManager)GetSystemService(InputMethodService);
            inputMethodManager.ShowSoftInput(view, ShowFlags.Implicit);
        }
    }
}
