/*
 * A user cell that lets the user pick a photo and upload it as a new avatar. When the picked image
 * exceeds 2.5 MB it is recompressed from its file path first. The image bytes are then
 * Base64-encoded, posted through ApiClient, and, if the reply holds an absolute URL, shown in the
 * cell and stored in UserAuthInfo. Services are property-injected from the IoC container, and any
 * exception in the tap handler is reported to the logger rather than thrown.
 */
using System;
using System.IO;
using System.Net;
using Autofac;
using TellaLor.Core;
using TellaLor.Core.Source;
using Landedor.ApiClient;
using Landedor.ApiClient.Analytics;
using Landedor.ApiClient.Model;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TellaLor.UI.View
{
	[XamlCompilation (XamlCompilationOptions.Compile)]
	public partial class UserMasterCell : ViewCell
	{
		/// <summary>
		/// Equal to 2.5 × 1024 × 1024 bytes.
		/// </summary>
		public const long ImageSizeLimit = 2621440; // this is 2.5MB (measured in bytes)

		public IApiClient ApiClient { get; set; }
		public ILoggerManager Logger { get; set; }

		public UserMasterCell ()
		{
			InitializeComponent();

			Height = 120;
			AppSettings.Instance.IoCContainer.InjectProperties(this);
		}

		async void OnImageClick(object sender, EventArgs args)
		{
			try
			{
				if (CrossMedia.Current.IsPickPhotoSupported)
				{
					// A null file means the user cancelled the picker, so nothing is uploaded.
					MediaFile file = await CrossMedia.Current.PickPhotoAsync(null);
					if (file == null)
					{
						return;
					}

					var stream = file.GetStream();
					if (stream != null && stream.Length > 0)
					{
						// compress image if it's too big
						if (stream.Length > ImageSizeLimit)
						{
							// The quality is the limit as a percentage of the actual size, capped
							// at 80. For a 5 MB file (5,242,880 bytes), 2621440 ÷ 5242880 × 100
							// gives 50. For a 3 MB file the result is about 83.3, which is capped
							// to 80.
							double ratio = (ImageSizeLimit / (double)stream.Length) * 100;
							ratio = Math.Min(ratio, 80);
							// The original stream is released first because the compressor reads
							// the file again from file.Path.
							stream.Dispose();
							stream = await DependencyService.Get<IPhotoCompressor>().CompressImageAsync(file.Path, (int)ratio);
						}

						string base64ImageString = ConvertToBase64(stream);
						stream.Dispose();
						var model = new AvatarUploadModel() { EncodedString = base64ImageString, Size = "Original" };
						var response = await ApiClient.PostUserAvatarAsync(model);
						if (response.StatusCode == HttpStatusCode.OK)
						{
							// The reply is treated as a URL string, possibly JSON-quoted.
							// Stripping the quotes lets the absolute-URI check below accept it.
							var newAvatar = response.ResponseContent.Replace("\"", string.Empty);
							if (Uri.IsWellFormedUriString(newAvatar, UriKind.Absolute))
							{
								var uri = new Uri(newAvatar);
								AvatarImageCircle.Source = ImageSource.FromUri(uri);
								UserAuthInfo.Instance.AvatarUrl = newAvatar;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
                Logger.Report(ex);
            }
		}

		string ConvertToBase64(Stream stream)
		{
			// MemoryStream.ToArray returns the whole buffer regardless of Position. Other streams
			// are copied only from their current position onward.
			if (stream is MemoryStream)
			{
				return Convert.ToBase64String(((MemoryStream)stream).ToArray());
			}
			else
			{
				using (var ms = new MemoryStream())
				{
					stream.CopyTo(ms);
					return Convert.ToBase64String(ms.ToArray());
				}
			}

		}

	}
}
