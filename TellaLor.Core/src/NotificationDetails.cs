/*
 * Carries a notification's text and the deep-link location it opens.
 */
namespace TellaLor.Core
{
	public class NotificationDetails
	{
		public string NotificationText;
		public DeepLink.Locations LaunchPage;
	}
}
