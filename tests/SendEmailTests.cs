/*
 * End-to-end tests of the "E-mail this file" dialog on a running host. OpenDialog enables the
 * feature on the document library, saves a default subject, and opens the dialog for Report.csv.
 * The tests then post the form and look for the resulting message among the mail files in maildir.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace PelteNix.Tests
{
    /// <summary>
    /// Tests in the "Host" collection share the running host and are not run in parallel with each
    /// other.
    /// </summary>
    [Collection("Host")]
    public class SendEmailTests
    {
        /// <summary>
        /// Sent mail is read from this directory, which can be overridden through the environment
        /// variable.
        /// </summary>
        private static readonly string maildir = Environment.GetEnvironmentVariable("PELTENIX_MAILDIR") ?? "/tmp/peltenix-smtp/mailbox/new";

        /// <summary>"E-mail this file" added to the host's document library and active, with that DefaultSubject; the dialog's URL for Report.csv (ID 2).</summary>
        private static RunningHost.Page OpenDialog(string subject)
        {
            string documents = RunningHost.ListId("/Documents/Forms/AllItems.aspx"), manage = RunningHost.ManageUrl(documents);
            RunningHost.Page page = RunningHost.Get(manage);
            // The feature is added only if the manage page lacks its Settings button, and the page
            // is then loaded again.
            if (!page.Body.Contains("btnSettings"))
            {
                RunningHost.AddEmailFeature(documents);
                page = RunningHost.Get(manage);
            }
            // Activation is posted only when the button is present, and its redirect is followed.
            if (page.Body.Contains("$btnActivate\"")) page = RunningHost.Get(RunningHost.Post(page, "btnActivate", "Activate").Location);
            string settings = RunningHost.Post(page, "btnSettings", "Settings").Location;
            RunningHost.Post(RunningHost.Get(settings), "__EVENTTARGET", "RptControls$Ok", "ListFeature.Settings.DefaultSubject.Value", subject);
            // The feature's Id is taken from the settings URL's Feature parameter.
            return RunningHost.Get("/_layouts/SendEmail.aspx?List=" + documents + "&ID=2&Feature=" + Regex.Match(settings, "Feature=([0-9a-f-]+)").Groups[1].Value);
        }

        private static string[] Messages(string text)
        {
            // Every mail file is read and filtered by a text that only the current test produced,
            // so mail from earlier runs never matches.
            return Directory.GetFiles(maildir).Select(File.ReadAllText).Where(m => m.Contains(text)).ToArray();
        }

        [Fact]
        public void SendsTheFileAsAnAttachmentFromTheCurrentUser()
        {
            RunningHost.Page dialog = OpenDialog("Sent: {0}");
            Assert.Contains("<td class=\"ms-formbody\">Report.csv</td>", dialog.Body);
            // The "{0}" in the default subject is replaced by the file name.
            Assert.Contains("value=\"Sent: Report.csv\"", dialog.Body);
            Assert.Contains("value=\"administrator@localhost\"", dialog.Body);

            string recipient = "r" + Guid.NewGuid().ToString("N") + "@example.com";
            RunningHost.Page sent = RunningHost.Post(dialog, "txtRecipient", recipient, "BtnOK", "Send");
            Assert.Contains("window.returnValue=true;doCancel();", sent.Body);
            string[] messages = Messages(recipient);
            // Delivery is not immediate, so the mailbox is polled up to 50 times at 100 ms.
            for (int i = 0; i < 50 && messages.Length == 0; i++) { Thread.Sleep(100); messages = Messages(recipient); }
            string message = Assert.Single(messages);
            Assert.Matches("(?m)^From: administrator@localhost\r?$", message);
            Assert.Matches("(?m)^To: " + recipient + "\r?$", message);
            Assert.Matches("(?m)^Subject: Sent: Report.csv\r?$", message);
            // Takes the base64 block after the attachment's headers. Convert.FromBase64String
            // skips the line breaks it contains, and the result must equal the file as the host
            // serves it.
            string attachment = Regex.Match(message, "filename=Report\\.csv\r?\n\r?\n([A-Za-z0-9+/=\r\n]+)").Groups[1].Value;
            Assert.Equal(RunningHost.Get("/Documents/Report.csv").Body, Encoding.UTF8.GetString(Convert.FromBase64String(attachment)));
        }

        [Fact]
        public void RefusesAMissingOrMalformedRecipientAndSendsNothing()
        {
            RunningHost.Page dialog = OpenDialog("File: {0}");
            string subject = "Unsent " + Guid.NewGuid();
            // The first post has no recipient at all, and the second has "someone@".
            RunningHost.Page page = RunningHost.Post(dialog, "txtSubject", subject, "BtnOK", "Send");
            Assert.Contains("Please enter a recipient", page.Body);
            page = RunningHost.Post(dialog, "txtSubject", subject, "txtRecipient", "someone@", "BtnOK", "Send");
            Assert.Contains("Please enter a valid e-mail address", page.Body);
            // Without the closing script, the dialog stays open.
            Assert.DoesNotContain("doCancel();</script>", page.Body);
            // The test waits a second, then checks that nothing with this unique subject was
            // delivered.
            Thread.Sleep(1000);
            Assert.Empty(Messages(subject));
        }
    }
}
