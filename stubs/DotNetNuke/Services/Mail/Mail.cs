// Stand-in for DNN (the host program; plain stand-in): only what the module calls.
// Sends nothing out: each message is written as an .eml file into the folder named by the
// appSetting "MailPickupFolder" (a path under the site when it starts with "~").
using System;
using System.Configuration;
using System.IO;
using System.Net.Mail;
using System.Text;
using System.Web.Hosting;

namespace DotNetNuke.Services.Mail
{
    public class Mail
    {
        /// <summary>Returns "" when the message was written, else the error text (as DNN does).</summary>
        public static string SendMail(string mailFrom, string mailTo, string cc, string bcc, string replyTo,
            MailPriority priority, string subject, MailFormat bodyFormat, Encoding bodyEncoding, string body,
            string[] attachments, string smtpServer, string smtpAuthentication, string smtpUsername,
            string smtpPassword, bool smtpEnableSSL)
        {
            string folder = ConfigurationManager.AppSettings["MailPickupFolder"];
            if (string.IsNullOrEmpty(folder))
            {
                return "MailPickupFolder is not set";
            }
            if (folder.StartsWith("~") && HostingEnvironment.IsHosted)
            {
                folder = HostingEnvironment.MapPath(folder);
            }
            else if (!Path.IsPathRooted(folder))
            {
                folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, folder.TrimStart('~', '/'));
            }
            try
            {
                Directory.CreateDirectory(folder);
                using (var message = new MailMessage())
                {
                    message.From = new MailAddress(mailFrom);
                    AddAddresses(message.To, mailTo);
                    AddAddresses(message.CC, cc);
                    AddAddresses(message.Bcc, bcc);
                    AddAddresses(message.ReplyToList, replyTo);
                    message.Priority = System.Net.Mail.MailPriority.Normal;
                    message.Subject = subject;
                    message.SubjectEncoding = bodyEncoding;
                    message.Body = body;
                    message.BodyEncoding = bodyEncoding;
                    message.IsBodyHtml = bodyFormat == MailFormat.Html;
                    if (attachments != null)
                    {
                        foreach (string attachment in attachments)
                        {
                            if (!string.IsNullOrEmpty(attachment))
                            {
                                message.Attachments.Add(new Attachment(attachment));
                            }
                        }
                    }
                    using (var client = new SmtpClient())
                    {
                        client.DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory;
                        client.PickupDirectoryLocation = folder;
                        client.Send(message);
                    }
                }
                return "";
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private static void AddAddresses(MailAddressCollection list, string addresses)
        {
            if (string.IsNullOrEmpty(addresses))
            {
                return;
            }
            foreach (string address in addresses.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (address.Trim().Length > 0)
                {
                    list.Add(new MailAddress(address.Trim()));
                }
            }
        }
    }
}
