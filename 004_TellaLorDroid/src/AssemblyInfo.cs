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

[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
