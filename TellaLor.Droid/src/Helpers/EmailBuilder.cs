/*
 * Opens the system email chooser for a support message. Recipients, subject and body come from
 * SupportEmailFormatter for the given options, with a caller-supplied address able to replace the
 * To list.
 */
using TellaLor.Core;
using Plugin.CurrentActivity;

namespace TellaLor.Droid.Helpers
{
    public class EmailBuilder
    {
        public static void GoToEmailClient(SupportEmailOptions options, string customDestinationEmail = null)
        {
            var email = new Android.Content.Intent(Android.Content.Intent.ActionSend);
            email = email.SetType("plain/text");

            var recipients = SupportEmailFormatter.Recipients(options);

            // The To address is chosen in order: first a custom address, unless it equals the
            // default support address (compared case-insensitively); then a non-empty To list from
            // the formatter; otherwise the default support address. For example, passing the
            // default address in capitals falls through to the formatter's list.
            if (!string.IsNullOrEmpty(customDestinationEmail) && customDestinationEmail.ToLower() != "support@helpdesk.example")
            {
                email.PutExtra(Android.Content.Intent.ExtraEmail, new string[] { customDestinationEmail });
            }
            else if (recipients.ContainsKey(EmailRecipientFields.To) && recipients[EmailRecipientFields.To].Length > 0){
                email.PutExtra(Android.Content.Intent.ExtraEmail, recipients[EmailRecipientFields.To]);
            }
            else
            {
                email.PutExtra(Android.Content.Intent.ExtraEmail, new string[] { "support@helpdesk.example" });
            }

            // Cc and Bcc are set whenever the formatter returns those keys, even if their arrays
            // are empty.
            if (recipients.ContainsKey(EmailRecipientFields.Cc))
            {
                email.PutExtra(Android.Content.Intent.ExtraCc, recipients[EmailRecipientFields.Cc]);
            }
            if (recipients.ContainsKey(EmailRecipientFields.Bcc))
            {
                email.PutExtra(Android.Content.Intent.ExtraBcc, recipients[EmailRecipientFields.Bcc]);
            }
            email.PutExtra(Android.Content.Intent.ExtraSubject, SupportEmailFormatter.Subject(options));

            // Message body
            email.PutExtra(Android.Content.Intent.ExtraText, SupportEmailFormatter.Message(options, false));

            // The chooser title comes from a string resource, and the chooser is started from the
            // current activity.
            CrossCurrentActivity.Current.Activity.StartActivity(Android.Content.Intent.CreateChooser(email, Resource.String.ChooseEmailClientTitle.GetStringResource()));
        }
    }
}
