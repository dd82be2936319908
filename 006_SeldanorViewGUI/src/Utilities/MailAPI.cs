using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Office.Interop.Outlook;
using System.Windows.Threading;

namespace Seldanor.View.GUI.Utilities
{
    /// <summary>
    /// Provides methods to send emails to recipients with optional email attachments
    /// </summary>
    public class MailAPI
    {
        /// <summary>
        /// available emails in user account
        /// </summary>
        private IEnumerable<string> availableEmails;

        /// <summary>
        /// Creates a new instance of the MailAPI class
        /// Retrieves the users available email accounts
        /// </summary>
        public MailAPI()
        {
            RecipientMailAddresses = new List<string>();
            AttachmentFilePaths = new List<string>();
            // Constructing an instance starts an Outlook COM object, so this fails wherever
            // Outlook is not installed or cannot be started.
            RetrieveAvailableEmails();
        }

        /// <summary>
        /// Makes us of an APP COM object for Outlook and retrieves the
        /// names of all email accounts created for the user
        /// This requires MS Outlook to be installed on the users machine
        /// </summary>
        private void RetrieveAvailableEmails()
        {
            //Get handle to MS Outlook
            var outLookApp = new Application();

            //Get handle to currently logged in user account
            var session = outLookApp.Session;

            //Get all the accounts of the logged in user
            var account = session.Accounts;
            //Store their email addresses
            availableEmails = account.Cast<Account>().Select(acc => acc.SmtpAddress);
        }

        /// <summary>
        /// The email account to use in order to send out the email message
        /// </summary>
        public string SelectedDeliveryEmailAddress { get; set; }

        /// <summary>
        /// Returns the users list of available email accounts
        /// retrieved when the instance was created
        /// </summary>
        public IEnumerable<string> AvailableEmailAccounts
        {
            // The sequence is a deferred LINQ query over the Accounts collection, so each
            // enumeration reads the Outlook accounts again rather than a snapshot taken at
            // construction.
            get { return availableEmails; }
        }

        /// <summary>
        /// MailRecipients collection stores strings which represent email addresses of recipients
        /// to which message is being sent
        /// </summary>
        public List<string> RecipientMailAddresses { get; set; }

        /// <summary>
        /// Adds email address of a recipient to the collection
        /// </summary>
        /// <param name="recipientMailAddress">email address of recipient</param>
        public void AddRecipient(string recipientMailAddress)
        {
            RecipientMailAddresses.Add(recipientMailAddress);
        }

        /// <summary>
        /// AttachmentFilePaths collection stores strings containing path where attachments are located
        /// Attachments themselves will be attached to a message
        /// </summary>
        public List<string> AttachmentFilePaths { get; set; }

        /// <summary>
        /// Adds an attachment path to the AttachmentFilePaths collection
        /// </summary>
        /// <param name="attachmentFilePath">location of email attachment</param>
        public void AddAttachment(string attachmentFilePath)
        {
            AttachmentFilePaths.Add(attachmentFilePath);
        }

        /// <summary>
        /// To make outlook to send emails without user being prompted to allow using email address
        /// - Run this method once before sending emails (pop up will prompt user about access
        /// - then restart Visual Studio (or Windows) for Outlook to restart
        /// </summary>
        public void GrantAccessToEmails()
        {
            var outlook = new Application();
            // The namespace itself is discarded; the call exists only to touch the MAPI namespace
            // so Outlook raises its access prompt.
            outlook.GetNamespace("MAPI");
            //clean up
            if (Marshal.IsComObject(outlook)) Marshal.FinalReleaseComObject(outlook);
            outlook = null;

        }

        /// <summary>
        /// Sends email using Outlook profile
        /// </summary>
        /// <param name="subject">subject of email message</param>
        /// <param name="messageBody">message body of the email</param>
        public void SendMail(string subject, string messageBody)
        {
            try
            {
                var outlook = new Application();
                var mailItem = (MailItem)outlook.CreateItem(OlItemType.olMailItem);
                // With no selected address Outlook uses its default account.
                if (SelectedDeliveryEmailAddress != null)
                {
                    Microsoft.Office.Interop.Outlook.Accounts oAccounts;
                    Microsoft.Office.Interop.Outlook.Account oAccount = null;
                    oAccounts = outlook.Session.Accounts;

                    //When using an Exchange account, you must pick one account and set it.
                    //check all accounts for the one we want:
                    foreach (Microsoft.Office.Interop.Outlook.Account account in oAccounts)
                    {
                        // If several accounts share the address, the last match wins because the
                        // loop does not stop early.
                        if (account.SmtpAddress == SelectedDeliveryEmailAddress)
                        {
                            oAccount = account;
                        }
                    }
                    if (oAccount != null)
                    {
                        mailItem.SendUsingAccount = oAccount;
                    }
                    else
                    {
                        // This is thrown inside the try block, so the catch below rewraps it and
                        // the caller sees this text appended to the generic message.
                        throw new MsoException("Could not find selected email account in available accounts for user.");
                    }
                }

                // Outlook separates recipients with semicolons; an empty list gives an empty To
                // line rather than an error.
                mailItem.To = String.Join(";", RecipientMailAddresses);
                foreach (var attachmentFilePath in AttachmentFilePaths)
                {
                    // Each path must point to an existing file, otherwise Outlook throws and the
                    // whole send fails before Send is reached.
                    mailItem.Attachments.Add(attachmentFilePath, Type.Missing, Type.Missing, Type.Missing);
                }

                mailItem.Subject = subject;
                mailItem.Body = messageBody;
                // Send queues the message without showing it to the user.
                mailItem.Send();

                //clean up
                if (Marshal.IsComObject(mailItem)) Marshal.FinalReleaseComObject(mailItem);
                // Release happens only on the success path; if any earlier step throws, the COM
                // objects are left for the finalizer.
                if (Marshal.IsComObject(outlook)) Marshal.FinalReleaseComObject(outlook);
                outlook = null;
            }
            catch (System.Exception ex)
            {
                // Only the message of the inner exception is kept, so its type and stack trace are
                // lost to the caller.
                throw new MsoException("Exception occured while accessing Outlook using MailAPI - MailApi.SendMail. " + ex.Message);
            }
        }


        /// <summary>
        /// Opens the email in an Outlook window using Outlook profile
        /// </summary>
        /// <param name="subject">subject of email message</param>
        /// <param name="messageBody">message body of the email</param>
        public void SendMailPopup(string subject, string messageBody)
        {
            try
            {
                var outlook = new Application();
                var mailItem = (MailItem)outlook.CreateItem(OlItemType.olMailItem);
                if (SelectedDeliveryEmailAddress != null)
                {
                    Microsoft.Office.Interop.Outlook.Accounts oAccounts;
                    Microsoft.Office.Interop.Outlook.Account oAccount = null;
                    oAccounts = outlook.Session.Accounts;

                    //When using an Exchange account, you must pick one account and set it.
                    //check all accounts for the one we want:
                    foreach (Microsoft.Office.Interop.Outlook.Account account in oAccounts)
                    {
                        if (account.SmtpAddress == SelectedDeliveryEmailAddress)
                        {
                            oAccount = account;
                        }
                    }
                    if (oAccount != null)
                    {
                        mailItem.SendUsingAccount = oAccount;
                    }
                    else
                    {
                        throw new MsoException("Could not find selected email account in available accounts for user.");
                    }
                }

                mailItem.To = String.Join(";", RecipientMailAddresses);
                foreach (var attachmentFilePath in AttachmentFilePaths)
                {
                    mailItem.Attachments.Add(attachmentFilePath, Type.Missing, Type.Missing, Type.Missing);
                }

                mailItem.Subject = subject;
                mailItem.Body = messageBody;
                // Display(false) is non-modal, so this returns while the message window is still
                // open and the user has not yet sent it.
                mailItem.Display(false);

                //clean up
                if (Marshal.IsComObject(mailItem)) Marshal.FinalReleaseComObject(mailItem);
                if (Marshal.IsComObject(outlook)) Marshal.FinalReleaseComObject(outlook);
                outlook = null;
            }
            catch (System.Exception ex)
            {
                // The text names SendMail even though it is raised from SendMailPopup.
                throw new MsoException("Exception occured while accessing Outlook using MailAPI - MailApi.SendMail. " + ex.Message);
            }
        }

        /// <summary>
        /// Exception thrown by the API
        /// Extends Exception class
        /// </summary>
        public class MsoException : System.Exception
        {
            public MsoException(string message)
                : base(message)
            {

            }
        }
    }
}
