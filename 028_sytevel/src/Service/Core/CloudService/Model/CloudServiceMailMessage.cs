/*
 * Holds one outgoing e-mail (addresses, subject, body and attachment file paths) and sends it over
 * SMTP with System.Net.Mail. Send reloads CloudServiceMailSettings on each call. It uses those
 * settings to overwrite From, ReplyTo and Sender: a "%" setting takes the caller's SenderEMail,
 * another value replaces it, and an empty one leaves the field out. It then builds a MailMessage
 * with only the non-empty fields and sends it, with explicit credentials when a user or password
 * is configured.
 */
using System;
using System.Collections.Generic;

namespace sytevel.Service.Core.CloudService.Model
{
    using System.Net;
    using System.Net.Mail;
    using System.ComponentModel;
    using System.Net.Mime;

    [EditorBrowsable(EditorBrowsableState.Never)]
    internal class CloudServiceMailMessage
    {
        public CloudServiceMailMessage()
        {
            // Starts with an empty list so Send can iterate it when no attachments are given.
            AttachementFiles = new List<string>();
        }

        public string SenderEMail { get; set; }

        public string FromEMail { get; set; }

        public string ReplyToEMail { get; set; }

        public string RecipientEMail { get; set; }

        public string CC { get; set; }

        public string Bcc { get; set; }

        public string Subject { get; set; }

        public string Body { get; set; }

        public List<string> AttachementFiles { get; set; }

        /// <summary>
        /// Order matters: From and ReplyTo read the caller's SenderEMail before Sender is
        /// overwritten. Example: settings Sender "X" and From "%", caller sender "a", give From "a"
        /// and Sender "X".
        /// </summary>
        public void Send()
        {
            var mailSettings = CloudServiceMailSettings.GetCurrentSettings();

            if (!string.IsNullOrEmpty(mailSettings.From))
            {
                if (mailSettings.From.Equals("%", StringComparison.OrdinalIgnoreCase))
                {
                    FromEMail = SenderEMail;
                }
                else
                {
                    FromEMail = mailSettings.From;
                }
            }
            else
            {
                FromEMail = string.Empty;
            }

            if (!string.IsNullOrEmpty(mailSettings.ReplyTo))
            {
                if (mailSettings.ReplyTo.Equals("%", StringComparison.OrdinalIgnoreCase))
                {
                    ReplyToEMail = SenderEMail;
                }
                else
                {
                    ReplyToEMail = mailSettings.ReplyTo;
                }
            }
            else
            {
                ReplyToEMail = string.Empty;
            }

            if (!string.IsNullOrEmpty(mailSettings.Sender))
            {
                if (mailSettings.Sender.Equals("%", StringComparison.OrdinalIgnoreCase))
                {
                    SenderEMail = SenderEMail;
                }
                else
                {
                    SenderEMail = mailSettings.Sender;
                }
            }
            else
            {
                SenderEMail = string.Empty;
            }

            // Disposing the MailMessage also disposes the attachments added below, which releases
            // their open file streams.
            using (var mailMsg = new MailMessage())
            {
                if (!string.IsNullOrEmpty(RecipientEMail))
                {
                    // Each address field holds one address; MailAddress throws FormatException for
                    // text it cannot parse.
                    mailMsg.To.Add(new MailAddress(RecipientEMail));
                }

                if (!string.IsNullOrEmpty(FromEMail))
                {
                    mailMsg.From = new MailAddress(FromEMail);
                }

                if (!string.IsNullOrEmpty(SenderEMail))
                {
                    mailMsg.Sender = new MailAddress(SenderEMail);
                }

                if (!string.IsNullOrEmpty(ReplyToEMail))
                {
                    mailMsg.ReplyToList.Add(new MailAddress(ReplyToEMail));
                }

                if (!string.IsNullOrEmpty(Subject))
                {
                    mailMsg.Subject = Subject;
                }

                if (!string.IsNullOrEmpty(Body))
                {
                    mailMsg.Body = Body;
                }

                if (!string.IsNullOrEmpty(CC))
                {
                    mailMsg.CC.Add(new MailAddress(CC));
                }

                if (!string.IsNullOrEmpty(Bcc))
                {
                    mailMsg.Bcc.Add(new MailAddress(Bcc));
                }

                foreach (var attachementFile in AttachementFiles)
                {
                    // Attachment opens the file by path, so a missing file throws before anything
                    // is sent.
                    var attachement = new Attachment(attachementFile);
                    
                    mailMsg.Attachments.Add(attachement);
                }

                var smtpClient = new SmtpClient(mailSettings.SmtpServer, mailSettings.SmtpPort);

                // Credentials are set only when a user or password is configured; otherwise the
                // client sends without any.
                if (!string.IsNullOrEmpty(mailSettings.SmtpUser) || !string.IsNullOrEmpty(mailSettings.SmtpPassword))
                {
                    smtpClient.UseDefaultCredentials = false;
                    smtpClient.Credentials = new NetworkCredential(mailSettings.SmtpUser, mailSettings.SmtpPassword);
                }

                smtpClient.Send(mailMsg);
            }
        }
    }
}
