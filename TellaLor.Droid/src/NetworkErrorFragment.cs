/*
 * Shows a full-screen error card, either a translated custom message or the default no-connection
 * screen, and closes it by popping the back stack. OnCreateView inflates the layout and picks the
 * mode. OnResume hides the keyboard, wires the touch and connectivity handlers and checks the
 * connection at once, and OnPause unwires both handlers. Without a message the card closes itself
 * when the connection returns, and in both modes lifting a finger on the content closes it. A
 * layout listener keeps the main image square.
 */
using System;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Views.InputMethods;
using Android.Graphics;
using static Landedor.ApiClient.Analytics.LogEnums;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Android.Support.V7.App;
namespace TellaLor.Droid
{
	public class NetworkErrorFragment : BaseNetworkErrorFragment, ViewTreeObserver.IOnGlobalLayoutListener
	{
		protected string Message { get; set; }
		/// <summary>
		/// A null or empty message selects the default connection screen, the only mode that closes
		/// when the connection comes back.
		/// </summary>
		protected bool HasMessage { get { return !string.IsNullOrEmpty(Message); } }

		protected TextView TitleTextView { get; set; }
		protected TextView DescriptionTextView { get; set; }
		protected TextView FooterTextView { get; set; }
		protected ImageView MainImageView { get; set; }
		protected ImageView CloseImageView { get; set; }
		protected View ContentView { get; set; }

		public NetworkErrorFragment(string message)
		{
			Message = message;
		}

		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			View view = inflater.Inflate(Resource.Layout.error_internet_connection, container, false);

			var color = ColorUtility.BrandColor();

			TitleTextView = view.FindViewById<TextView>(Resource.Id.error_internet_connection_title_textview);
			DescriptionTextView = view.FindViewById<TextView>(Resource.Id.error_internet_connection_description_textView);
			FooterTextView = view.FindViewById<TextView>(Resource.Id.error_internet_connection_footer_textview);
			MainImageView = view.FindViewById<ImageView>(Resource.Id.error_internet_connection_card_widget_image_view);
			CloseImageView = view.FindViewById<ImageView>(Resource.Id.error_internet_connection_close_ImageView);
			MainImageView.ViewTreeObserver.AddOnGlobalLayoutListener(this);

			// With a message the title is blanked, another image is shown and the close icon and
			// footer take the brand color; without one the close icon is hidden, though a tap
			// still closes the card.
			if (HasMessage)
			{
				TitleTextView.Text = string.Empty;
				MainImageView.SetImageResource(Resource.Drawable.calling_all_players);
				DescriptionTextView.Text = StringTranslator.Translate(Message);

				var brand = Android.Graphics.Color.ParseColor(color);
				CloseImageView.Drawable.SetColorFilter(brand, PorterDuff.Mode.Multiply);
				FooterTextView.SetTextColor(brand);
			}
			else
			{
				CloseImageView.Visibility = ViewStates.Invisible;
			}
			return view;
		}

		public override void OnResume()
		{
			base.OnResume();

			var inputMethodManager = Activity.GetSystemService(Android.Content.Context.InputMethodService) as InputMethodManager;
			// Hides any keyboard still open from the previous screen so it does not cover the
			// card.
			inputMethodManager.HideSoftInputFromWindow(Activity.FindViewById(Android.Resource.Id.Content).WindowToken, HideSoftInputFlags.NotAlways);

			if (Activity.CurrentFocus != null)
			{
				Activity.CurrentFocus.ClearFocus();
			}

			// Looked up here on the created view rather than in OnCreateView, and detached again
			// in OnPause.
			ContentView = View.FindViewById(Resource.Id.error_internet_connection_content_view);
			ContentView.Touch += ContentView_Touch;

			// Removing before adding keeps a single handler even if OnResume runs twice without
			// OnPause.
			Connectivity.ConnectivityChanged -= CrossConnectivity_Current_ConnectivityChanged;
			Connectivity.ConnectivityChanged += CrossConnectivity_Current_ConnectivityChanged;

			// Checks at once, since a connection restored while paused raises no event here.
			CheckConnectivity();
		}

		void CrossConnectivity_Current_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
		{
			CheckConnectivity();
		}

		void CheckConnectivity()
		{
			// For example, with no message and IsConnected true the card closes; with a message it
			// stays until tapped.
			if (!HasMessage && Connectivity.IsConnected)
			{
				FinishWithAnimation();
			}
		}

		public override void OnPause()
		{
			base.OnPause();
			ContentView.Touch -= ContentView_Touch;
			Connectivity.ConnectivityChanged -= CrossConnectivity_Current_ConnectivityChanged;
		}

		void ContentView_Touch(object sender, View.TouchEventArgs e)
		{
			if (e.Event.Action == MotionEventActions.Up)
			{
				// Detached first so further Up events during the pop do not close twice.
				ContentView.Touch -= ContentView_Touch;
				FinishWithAnimation();
			}
		}

		public override void FinishWithAnimation()
		{
			// After detach Activity is null and nothing happens.
			if (Activity != null)
			{
				try
				{
					var mainActivity = Activity as AppCompatActivity;
					// If the pop throws, the container is not hidden and the exception is only
					// logged at Info severity.
					mainActivity.SupportFragmentManager.PopBackStack();
					MainApplication.Instance.ShowNetworkErrorContainer(false);
				}
				catch (Java.Lang.RuntimeException e)
				{
					Logger.Report(e, new System.Collections.Generic.Dictionary<string, string>() { ["message"] = "attempting transaction on paused activity" }, Severity.Info);
				}
			}
		}

		/// <summary>
		/// Registered in OnCreateView and never removed by this class, so it runs on every layout
		/// pass.
		/// </summary>
		public void OnGlobalLayout()
		{
			var width = MainImageView.MeasuredWidth;
			// Height follows measured width, e.g. 320 wide gives 320×320; set only when it changes,
			// since each new setting lays the view out again.
			if (MainImageView.LayoutParameters?.Width != width || MainImageView.LayoutParameters.Height != width)
				MainImageView.LayoutParameters = new LinearLayout.LayoutParams(width, width);
		}
	}
}
