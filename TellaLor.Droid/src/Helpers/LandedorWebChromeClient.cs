/*
 * Chrome client for MainActivity's web view. It handles page file uploads by building an "Upload
 * Image" chooser that lists camera apps when camera permission is granted, plus image pickers, all
 * started with MainActivity.FILECHOOSER_RESULTCODE. The pending upload callback and the camera
 * output URI are stored on the activity, so its result handling can finish the upload. It also
 * drives an optional progress bar and asks the user before a page gets geolocation.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Net;
using Android.OS;
using Android.Preferences;
using Android.Provider;
using Android.Runtime;
using Android.Support.V7.App;
using Android.Support.V4.Graphics.Drawable;
using Android.Util;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Plugin.Permissions;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using Java.IO;
using System.Collections.Generic;
using TellaLor.Droid;
using TellaLor.Core;
using Plugin.Permissions.Abstractions;
using Permission = Plugin.Permissions.Abstractions.Permission;

namespace TellaLor.Droid.Helpers
{
    public class LandedorWebChromeClient: WebChromeClient
    {
        private readonly MainActivity context;
        private ProgressBar progressBar;

        public LandedorWebChromeClient(MainActivity context, ProgressBar progressBar)
        {
            this.context = context;
            this.progressBar = progressBar;
        }

        /// <summary>
        /// Package names already added while building one chooser. It deduplicates across the file
        /// and camera lists and is set to null between requests. While it is null, AddExtraIntents
        /// adds every match without checking.
        /// </summary>
        private List<string> extraIntents;
        /// <summary>
        /// Returning true tells the web view the app will answer filePathCallback itself. The work
        /// is posted to the UI thread because the permission calls are awaited.
        /// </summary>
        public override bool OnShowFileChooser(Android.Webkit.WebView webView, Android.Webkit.IValueCallback filePathCallback, Android.Webkit.WebChromeClient.FileChooserParams fileChooserParams)
        {
            context.RunOnUiThread(async () =>
            {
                extraIntents = new List<string>();

                List<Intent> intentFileList = new List<Intent>();
                // Kept on the activity so its activity-result handler can deliver the picked file
                // or photo.
                context.mUploadMessage = filePathCallback;

                Intent fileChooserIntent = CreateFileChooserIntent();
                // Image pickers are collected first. Their packages are recorded in extraIntents,
                // so a package that also answers the camera intent is not listed twice.
                intentFileList = AddExtraIntents(intentFileList, fileChooserIntent);

                try
                {

                    //if camera permission granted, use camera
                    bool cameraGranted = (await PermissionsImplementation.Current.CheckPermissionStatusAsync(Permission.Camera)) == PermissionStatus.Granted;

                    var intentCameraList = new List<Intent>();
                    // Creating the camera intent also sets the activity's fileChooserCameraUri,
                    // where a captured photo is written.
                    Intent cameraIntent = CreateCameraIntent(context);

                    if (cameraGranted)
                    {
                        intentCameraList = AddExtraIntents(intentCameraList, cameraIntent);
                        // Camera entries go first and pickers after, so the last entry becomes the
                        // chooser's main target. For example, [camera, pickerA, pickerB] targets
                        // pickerB and shows the others as extra entries.
                        intentCameraList.AddRange(intentFileList);
                        context.StartActivityForResult(
                            CreateIntentChooser(intentCameraList, cameraIntent), MainActivity.FILECHOOSER_RESULTCODE);
                        extraIntents = null;
                        return;
                    }

                    //attempt to get it if not explicitly denied
                    var res = await PermissionsImplementation.Current.RequestPermissionsAsync(Permission.Camera);

                    if (res[Permission.Camera] == PermissionStatus.Granted)
                    {
                        intentCameraList = AddExtraIntents(intentCameraList, cameraIntent);
                        intentCameraList.AddRange(intentFileList);

                        context.StartActivityForResult(
                            CreateIntentChooser(intentCameraList, cameraIntent), MainActivity.FILECHOOSER_RESULTCODE);
                        extraIntents = null;
                        return;
                    }

                    //no camera permissions
                    intentCameraList = AddExtraIntents(intentCameraList, fileChooserIntent);
                    intentCameraList.AddRange(intentFileList);

                    context.StartActivityForResult(
                        CreateIntentChooser(intentCameraList, fileChooserIntent), MainActivity.FILECHOOSER_RESULTCODE);
                }
                catch (Exception)
                {
                    context.StartActivityForResult(
                    CreateIntentChooser(intentFileList, fileChooserIntent), MainActivity.FILECHOOSER_RESULTCODE);
                }


                extraIntents = null;

            });

            return true;
        }

        private Intent CreateCameraIntent(MainActivity mainActivity)
        {
            Intent cameraIntent = new Intent(MediaStore.ActionImageCapture);
            mainActivity.fileChooserCameraUri = CreateImageFileUri();

            cameraIntent.PutExtra(MediaStore.ExtraOutput, mainActivity.fileChooserCameraUri);

            return cameraIntent;
        }

        /// <summary>
        /// Takes the last intent off the list (this changes the caller's list) and uses it as the
        /// chooser target, with the rest as initial intents. An empty list gives a plain chooser
        /// over initialIntent, letting the system list the handlers.
        /// </summary>
        private Intent CreateIntentChooser(List<Intent> extraIntentList, Intent initialIntent)
        {
            if (extraIntentList.Count > 0)
            {
                Intent intent = extraIntentList[(extraIntentList.Count - 1)];
                extraIntentList.Remove(intent);

                Intent chooserIntent = Intent.CreateChooser(intent, "Upload Image");
                chooserIntent.PutExtra(Intent.ExtraInitialIntents, extraIntentList.ToArray());

                return chooserIntent;
            }
            else
            {
                return Intent.CreateChooser(initialIntent, "Upload Image");
            }
        }

        private Intent CreateFileChooserIntent()
        {
            Intent fileChooserIntent = new Intent(Intent.ActionGetContent);
            fileChooserIntent.AddCategory(Intent.CategoryOpenable);
            fileChooserIntent.SetType("image/*");
            return fileChooserIntent;
        }

        /// <summary>
        /// Adds one copy of the intent per matching default activity, each pinned to its package
        /// with SetPackage, and returns the same list it changed.
        /// </summary>
        private List<Intent> AddExtraIntents(List<Intent> list, Intent intent)
        {
            IList<ResolveInfo> listInfo = context.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly);

            foreach (ResolveInfo info in listInfo)
            {
                string packageName = info.ActivityInfo.PackageName;
                if (extraIntents == null || !this.extraIntents.Contains(packageName)) //just in case a 2nd intent is called.
                {

                    extraIntents?.Add(packageName);
                    var packageIntent = new Intent(intent);
                    packageIntent.SetPackage(packageName);
                    list.Add(packageIntent);
                }
            }

            return list;
        }

        private Android.Net.Uri CreateImageFileUri()
        {
            File path = context.GetExternalFilesDir(Android.OS.Environment.DirectoryPictures);
            File photoFile = new File(path, string.Format("{0}.jpeg", DateTime.Now.ToFileTime()));
            return Android.Net.Uri.FromFile(photoFile);
        }

        public override void OnProgressChanged(Android.Webkit.WebView view, int newProgress)
        {
            base.OnProgressChanged(view, newProgress);

            if (this.progressBar != null)
            {
                this.progressBar.Progress = newProgress;
                // The bar shows while loading and is hidden at 100. A null bar is allowed and
                // simply skipped.
                this.progressBar.Visibility = newProgress < 100
                    ? Android.Views.ViewStates.Visible
                    : Android.Views.ViewStates.Invisible;
            }
        }

        public override void OnGeolocationPermissionsShowPrompt(string origin, GeolocationPermissions.ICallback callback)
        {
            Android.App.AlertDialog.Builder builder = new Android.App.AlertDialog.Builder(this.context);
            builder.SetTitle(Resource.String.DialogLocationServicesTitle)
                .SetMessage(string.Format(Application.Context.GetString(Resource.String.DialogLocationServicesMessage), origin))
                .SetPositiveButton(Resource.String.DialogLocationServicesButtonYes, (sender, args) =>
                {
                    // The last argument false means the answer is not remembered, so the page is
                    // asked about again on its next request.
                    callback.Invoke(origin, true, false);
                })
                .SetNegativeButton(Resource.String.DialogLocationServicesButtonNo, (sender, args) =>
                {
                    callback.Invoke(origin, false, false);
                });
            builder.Create().Show();
        }

    }

}
