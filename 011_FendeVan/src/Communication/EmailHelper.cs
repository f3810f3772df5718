/*
 * Starts e-mail from an activity in one of two ways. A plain message goes through a chooser of
 * mail apps, and a message with a file attached goes to one mail app picked by package name. Each
 * path falls back to a toast when no app can take the intent.
 */
using System;
using Android.Content;
using Android.Net;
using Android.Support.V4.Content;
using Android.Widget;
using Java.IO;
using Android.Support.V4.App;
using System.Linq;
using Android.Content.PM;

namespace FendeVan.Communication
{
    public class EmailHelper
    {
        readonly FragmentActivity _activity;

        public EmailHelper(FragmentActivity activity)
        {
            _activity = activity;
        }

        public void SendEmail(string to, string subject, string body)
        {
            Intent email = new Intent(Intent.ActionSendto);
            // ActionSendto with a bare mailto: URI limits the chooser to apps that handle e-mail
            // addresses.
            email.SetData(Android.Net.Uri.Parse("mailto:"));
            email.PutExtra(Intent.ExtraEmail, new string[] { to });
            email.PutExtra(Intent.ExtraSubject, subject);
            email.PutExtra(Intent.ExtraText, body);

            try
            {
                _activity.StartActivity(Intent.CreateChooser(email, "Send Support Request"));
            }
            catch (ActivityNotFoundException)
            {
                Toast.MakeText(_activity, "There are no email clients installed.", ToastLength.Short).Show();
            }
        }

        public void SendEmailWithAttachement(string to, string subject, string body, string filePath)
        {
            var file = new File(filePath);
            file.SetReadable(true, false);
            // The authority string must match a FileProvider declared in the app manifest,
            // otherwise GetUriForFile throws.
            var bodyUri = FileProvider.GetUriForFile(_activity, "com.mivoto.pelnoto.fileprovider", file);

            var sendArchiveIntent = new Intent(Intent.ActionSend);

            sendArchiveIntent.PutExtra(Intent.ExtraEmail, new[] { to });
            sendArchiveIntent.PutExtra(Intent.ExtraSubject, subject);
            sendArchiveIntent.PutExtra(Intent.ExtraText, body);
            sendArchiveIntent.PutExtra(Intent.ExtraStream, bodyUri);
            // Lets the receiving app read the content URI of the attachment.
            sendArchiveIntent.AddFlags(ActivityFlags.GrantReadUriPermission);
            sendArchiveIntent.SetType("message/rfc822");

            try
            {
                // Lists every activity able to take the intent and keeps the first whose package
                // name equals the fixed one. When none matches, a toast is shown and nothing is
                // sent.
                var gmailApp = _activity.PackageManager.QueryIntentActivities(sendArchiveIntent, PackageInfoFlags.MatchAll).FirstOrDefault(x => x.ActivityInfo.PackageName == "com.google.android.gm");
                if (gmailApp != null)
                {
                    sendArchiveIntent.SetPackage(gmailApp.ActivityInfo.PackageName);
                    _activity.StartActivity(sendArchiveIntent);
                }
                else
                {
                    Toast.MakeText(_activity, "There are no email clients installed.", ToastLength.Short).Show();
                }
            }
            catch (ActivityNotFoundException)
            {
                Toast.MakeText(_activity, "There are no email clients installed.", ToastLength.Short).Show();
            }
        }
    }
}
