using Android;
using Android.App;
using Android.Runtime;
using TellaLor.Core;
using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("TellaLor.Droid")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("")]
[assembly: AssemblyProduct("TellaLor.Droid")]
[assembly: AssemblyCopyright("Copyright ©  2018")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]

[assembly: ComVisible(false)]

[assembly: Application(
	Debuggable = Constants.BackdoorsEnabled, 
#if DEBUG
	UsesCleartextTraffic = true,
#else
	UsesCleartextTraffic = false,
#endif
	HardwareAccelerated = true, 
	LargeHeap = true, 
	Icon = "@drawable/appicon")]

// The app's renderers, effects and services, as Xamarin.Forms finds them.
[assembly: Xamarin.Forms.ExportRenderer(typeof(TellaLor.UI.View.HomePage), typeof(TellaLor.Droid.WebViewControl))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(TellaLor.UI.View.MainMasterDetail), typeof(TellaLor.Droid.MainMasterDetailRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(TellaLor.UI.View.ImageCircle), typeof(TellaLor.Droid.ImageCircleRenderer))]
[assembly: Xamarin.Forms.ExportRenderer(typeof(TellaLor.UI.View.MenuButton), typeof(TellaLor.Droid.DroidMenuButtonRenderer))]
[assembly: Xamarin.Forms.ResolutionGroupName("TellaLor")]
[assembly: Xamarin.Forms.ExportEffect(typeof(TellaLor.Droid.DroidCircleEffect), "CircleViewEffect")]
[assembly: Xamarin.Forms.ExportEffect(typeof(TellaLor.Droid.DroidShadowEffect), "ShadowEffect")]
[assembly: Xamarin.Forms.ExportEffect(typeof(TellaLor.Droid.DroidNoBorderEffect), "NoBorderEffect")]
[assembly: Xamarin.Forms.ExportEffect(typeof(TellaLor.Droid.DroidFreezeScreenEffect), "FreezeScreenEffect")]
[assembly: Xamarin.Forms.ExportEffect(typeof(TellaLor.Droid.UI.Forms.DroidScrolledEventsEffect), "ScrolledEventsEffect")]
[assembly: Xamarin.Forms.ExportEffect(typeof(TellaLor.Droid.DroidCornerRadiusEffect), "CornerRadiusEffect")]
[assembly: Xamarin.Forms.Dependency(typeof(TellaLor.Droid.PhotoCompressor))]

[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
