/*
 * Builds the recipients, subject and body of a support email from AppSettings and from device info
 * resolved through the IoC container. Recipients sends to the configured reply address when CC
 * support is enabled and an address is set, and otherwise to the support mailbox. BuildRecipients
 * addresses a given email and copies support under the same condition. Message chooses a body
 * template by SupportEmailOptions.
 */
using System.Collections.Generic;
using Autofac;

namespace TellaLor.Core
{
    public static class SupportEmailFormatter
    {
        static SupportEmailFormatter() { }

        public static Dictionary<EmailRecipientFields, string[]> Recipients(SupportEmailOptions options)
        {
            var recipients = new Dictionary<EmailRecipientFields, string[]>();
            if (AppSettings.Instance.CcSupportEmailEnabled && !string.IsNullOrWhiteSpace(AppSettings.Instance.SupportEmailReplyAddress))
            {
                recipients.Add(EmailRecipientFields.To, new[] {AppSettings.Instance.SupportEmailReplyAddress});
                return recipients;
            }
            recipients.Add(EmailRecipientFields.To, new[] { $"Landedor App Support <{Constants.SupportEmail}>" });
            return recipients;
        }

        /// <summary>
        /// This always returns an empty string and ignores options.
        /// </summary>
        public static string Subject(SupportEmailOptions options)
        {
            return string.Empty;
        }

        /// <summary>
        /// Every device and settings value is read before the switch. The container must therefore
        /// hold an IDeviceInfo even when options matches no case and null is returned.
        /// </summary>
        public static string Message(SupportEmailOptions options, bool ios = true)
        {
            var device = AppSettings.Instance.IoCContainer.Resolve<IDeviceInfo>();
            var appname = device.Appname;
            var appversion = device.AppVersion;
            var osVersion = device.OsVersion;
            var deviceNickname = device.DeviceName;
            var deviceModel = device.DeviceModelNumber;
            var groupCode = AppSettings.Instance.GroupCode;
            var username = AppSettings.Instance.UserName;
            var employerOrg = AppSettings.Instance.EmployerOrganization;
            var programName = AppSettings.Instance.ProgramName;

            switch (options)
            {
                case SupportEmailOptions.None:
                    // The None and GroupCode bodies differ only in the label, "Code
                    // (unsuccessful):" versus "Code:".
                    return $"Please describe how we can help you.\n\n\n\n\n\n\n\n\n–––––––––––––––––––––––––––\nSupport reference: please do not delete or edit anything below.\nCode (unsuccessful): {groupCode}\n{appname} v{appversion}\n{(ios ? "iOS" : "Android")} {osVersion}\n{deviceNickname} {deviceModel}";
                case SupportEmailOptions.GroupCode:
                    return $"Please describe how we can help you.\n\n\n\n\n\n\n\n\n–––––––––––––––––––––––––––\nSupport reference: please do not delete or edit anything below.\nCode: {groupCode}\n{appname} v{appversion}\n{(ios ? "iOS" : "Android")} {osVersion}\n{deviceNickname} {deviceModel}";
                case SupportEmailOptions.SignedIn:
                    // The signed-in reference drops the group code and shows user and employer
                    // details instead. On Android it lists only the model number, without the
                    // device nickname.
                    return $"Please describe how we can help you.\n\n\n\n\n\n\n\n\n–––––––––––––––––––––––––––\nSupport reference: please do not delete or edit anything below.\n{username}\n{employerOrg} {programName}\n{appname} v{appversion}\n{(ios ? "iOS" : "Android")} {osVersion}\n{(ios?deviceNickname+" "+deviceModel:deviceModel)}";
                // The Substring cut assumes the SignedIn body starts with exactly that opening
                // sentence. If the sentence is edited in one place but not the other, the cut
                // lands in the wrong spot.
                case SupportEmailOptions.AppReview:
                    // Asked from the "enjoying the app?" prompt; the reference is the signed-in one.
                    return "Please tell us how we can make the app better for you." + Message(SupportEmailOptions.SignedIn, ios).Substring("Please describe how we can help you.".Length);
            }

            return null;
        }

        public static Dictionary<EmailRecipientFields, string[]> BuildRecipients(string email)
        {
            var recipients = new Dictionary<EmailRecipientFields, string[]>();
            recipients.Add(EmailRecipientFields.To, new[] { email });
            // The Cc entry is the bare support address, without the display name that Recipients
            // uses.
            if (AppSettings.Instance.CcSupportEmailEnabled && !string.IsNullOrWhiteSpace(AppSettings.Instance.SupportEmailReplyAddress))
            {
                recipients.Add(EmailRecipientFields.Cc, new[] { Constants.SupportEmail });
                return recipients;
            }
            return recipients;
        }
    }
}
