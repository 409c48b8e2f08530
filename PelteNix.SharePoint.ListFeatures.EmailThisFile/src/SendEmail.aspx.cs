/*
 * Sends the current list item's file as an e-mail attachment from a SharePoint dialog page. OnInit
 * gets the current ListFeature, registers the page with it, and wires the dialog's OK button,
 * relabelled "Send", to Send. OnLoad reads the list item from SPContext on every request. Only on
 * the first request does it prefill the subject, body and sender. Send validates the form, mails
 * the file through the web application's outbound SMTP server and closes the dialog only if
 * nothing threw.
 */
using System;
using System.Collections.Generic;
using System.Web.UI;
using System.Web.UI.WebControls;
using Microsoft.SharePoint;
using Microsoft.SharePoint.WebControls;
using PelteNix.SharePoint.ListFeatures;
using System.Diagnostics;
using System.IO;
using System.Net.Mail;
using Microsoft.SharePoint.Utilities;
using System.Text.RegularExpressions;

namespace PelteNix.SharePoint.ListFeatures.EmailThisFile
{
    public class SendEmail : UnsecuredLayoutsPageBase
    {
        /// <summary>
        /// Used as a string.Format template where {0} becomes the item name, e.g. "Sending {0}"
        /// with item "report.docx" gives "Sending report.docx".
        /// </summary>
        string defaultSubject = string.Empty;
        string defaultBody = string.Empty;

        //Form elements
        protected TextBox txtSubject;
        protected TextBox txtBody;
        protected TextBox txtRecipient;
        protected TextBox txtSender;

        protected Literal litFileName;
        protected Literal litError;
        protected Literal litRecipient;
        protected Literal litSender;

        protected string sourceUrl = string.Empty;
        protected SPListItem currentListItem;
        ListFeature listFeature;

        public string DefaultSubject
        {
            get { return defaultSubject; }
            set { defaultSubject = value; }
        }

        public string DefaultBody
        {
            get { return defaultBody; }
            set { defaultBody = value; }
        }

        protected ListFeature ListFeature
        {
            get { return listFeature; }
            set { listFeature = value; }
        }


        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);

            //Get the current list feature
            ListFeature = PelteNix.SharePoint.ListFeatures.ListFeature.Current;

            //Register self in the list feature
            if (ListFeature != null)
                ListFeature.Register(this);

            //Setup the dialog buttons
            (Page.Master as DialogMaster).OkButton.Text = "Send";
            (Page.Master as DialogMaster).OkButton.Click += Send;

        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            SPList currentList = SPContext.Current.List;
            // Set on every request, postbacks included, because the Send click handler runs after
            // Load and reads this item.
            currentListItem = SPContext.Current.ListItem;

            sourceUrl = SPUtility.GetFullUrl(SPContext.Current.Site, currentList.RootFolder.Url);

            // Prefill only on the first request so a postback does not overwrite what the user
            // typed, which view state carries back.
            if (!IsPostBack)
            {
                try
                {
                    //Fill in some default data
                    litFileName.Text = currentListItem.Name;

                    txtSubject.Text = string.Format(this.DefaultSubject, currentListItem.Name);
                    txtBody.Text = string.Format(this.DefaultBody, currentListItem.Name);
                    txtSender.Text = SPContext.Current.Web.CurrentUser.Email;

                    // Only a hint here; CheckValidation is what actually blocks sending when the
                    // profile has no address.
                    if (string.IsNullOrEmpty(txtSender.Text))
                    {
                        litSender.Text = "Your e-mail address is not filled in your user profile";
                    }

                }
                catch (Exception ex)
                {
                    // The exception is logged and the page still renders, showing the message in
                    // litError.
                    System.Diagnostics.Trace.TraceError("OnLoad error: " + ex.ToString());
                    litError.Text = "An error occurred while loading this page. <br />A new log entry has been added.<br />Please contact your system administrator";
                }
            }
        }

        protected void Send(object sender, EventArgs e)
        {
            if (!CheckValidation())
                return;

            Stream binaryStream = null;
            // Decides after the finally block whether the dialog may close.
            bool ErrorOccurred = false;

            try
            {
                //Get the outgoing smtp server
                var webApplication = SPContext.Current.Site.WebApplication;
                var smtpServer = webApplication.OutboundMailServiceInstance.Server.Address;

                //Create the email message, sent from the current user's own address
                var senderAddress = SPContext.Current.Web.CurrentUser.Email;
                // The From address comes from the user profile, not from txtSender, so edits to
                // that box do not change the sender.
                var mailMessage = new MailMessage(senderAddress, txtRecipient.Text, txtSubject.Text, txtBody.Text);

                //Attach the file
                binaryStream = currentListItem.File.OpenBinaryStream();
                // The attachment reads from the open stream, so the stream must stay open until
                // smtpClient.Send finishes; the finally block disposes it afterwards.
                mailMessage.Attachments.Add(new Attachment(binaryStream, currentListItem.Name));

                //Send the message
                var smtpClient = new SmtpClient(smtpServer);
                // Authenticates to the SMTP server with the credentials of the current security
                // context.
                smtpClient.Credentials = System.Net.CredentialCache.DefaultNetworkCredentials;
                smtpClient.Send(mailMessage);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceError("Send() error: " + ex.ToString());
                litError.Text = "An error occurred while loading submitting this form. <br />A new log entry has been added.<br />Please contact your system administrator";
                ErrorOccurred = true;
            }
            finally
            {
                if (binaryStream != null)
                    binaryStream.Dispose();
            }

            if (!ErrorOccurred)
            {
                // The script sets the dialog's return value to true and calls doCancel to close
                // the dialog. The "OkAndClose" key keeps it from being registered twice.
                Page.ClientScript.RegisterStartupScript(this.GetType(), "OkAndClose", "<script>window.returnValue=true;doCancel();</script>");
            }

        }

        /// <summary>
        /// The checks run in order and stop at the first failure, setting litError and the
        /// field-specific message. A successful run clears litError and litRecipient but not
        /// litSender.
        /// </summary>
        bool CheckValidation()
        {
            if (string.IsNullOrEmpty(txtRecipient.Text))
            {
                litError.Text = "Please correct the errors in the form";
                litRecipient.Text = "Please enter a recipient";
                return false;
            }
            Regex emailAddressRegex = new Regex(@"^([a-zA-Z0-9_\-\.\+]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,}|[0-9]{1,3})(\]?)$");
            if (!emailAddressRegex.IsMatch(txtRecipient.Text))
            {
                litError.Text = "Please correct the errors in the form";
                litRecipient.Text = "Please enter a valid e-mail address";
                return false;
            }
            // Checked again at send time because Send uses the profile address as the sender.
            if (string.IsNullOrEmpty(SPContext.Current.Web.CurrentUser.Email))
            {
                litError.Text = "Please correct the errors in the form";
                litSender.Text = "Your e-mail address is not filled in your user profile";
                return false;
            }

            litError.Text = string.Empty;
            litRecipient.Text = string.Empty;

            return true;
        }

    }
}
