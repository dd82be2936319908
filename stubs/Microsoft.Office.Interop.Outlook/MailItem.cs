// Stand-in for Outlook's interop assembly (Microsoft.Office.Interop.Outlook): the mail item and
// its attachments.
namespace Microsoft.Office.Interop.Outlook
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Text;

    public interface MailItem
    {
        Account SendUsingAccount { get; set; }
        string To { get; set; }
        string Subject { get; set; }
        string Body { get; set; }
        Attachments Attachments { get; }
        void Send();
        void Display(object Modal);
    }

    public class Attachment
    {
        internal Attachment(string fileName, byte[] content)
        {
            FileName = fileName;
            Content = content;
        }

        public string FileName { get; }

        internal byte[] Content { get; }
    }

    public class Attachments : IEnumerable
    {
        private readonly List<Attachment> attachments = new List<Attachment>();

        public int Count => attachments.Count;

        /// <summary>
        /// Copies the file into the mail at once, as Outlook does, so it may be deleted afterwards.
        /// Only file paths are taken; the other arguments are ignored.
        /// </summary>
        public Attachment Add(object Source, object Type, object Position, object DisplayName)
        {
            var path = (string)Source;
            var attachment = new Attachment(Path.GetFileName(path), File.ReadAllBytes(path));
            attachments.Add(attachment);
            return attachment;
        }

        public IEnumerator GetEnumerator()
        {
            return attachments.GetEnumerator();
        }
    }

    internal sealed class MailItemClass : MailItem
    {
        private readonly Application application;

        internal MailItemClass(Application application)
        {
            this.application = application;
        }

        public Account SendUsingAccount { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public Attachments Attachments { get; } = new Attachments();

        public void Send()
        {
            application.Queue(this);
        }

        /// <summary>
        /// Writes the mail as a draft into the temporary folder and opens it; a mail program
        /// opens an .eml with the header X-Unsent: 1 as a new message ready to send.
        /// </summary>
        public void Display(object Modal)
        {
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".eml");
            File.WriteAllText(path, ToMime(), Encoding.ASCII);
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }

        private string ToMime()
        {
            const string boundary = "----=_Part_0";
            var mime = new StringBuilder();
            mime.Append("X-Unsent: 1\r\n");
            if (SendUsingAccount != null) mime.Append("From: " + SendUsingAccount.SmtpAddress + "\r\n");
            mime.Append("To: " + (To ?? string.Empty).Replace(';', ',') + "\r\n");
            mime.Append("Subject: " + EncodeWord(Subject ?? string.Empty) + "\r\n");
            mime.Append("MIME-Version: 1.0\r\n");
            mime.Append("Content-Type: multipart/mixed; boundary=\"" + boundary + "\"\r\n\r\n");
            mime.Append("--" + boundary + "\r\n");
            mime.Append("Content-Type: text/plain; charset=utf-8\r\nContent-Transfer-Encoding: base64\r\n\r\n");
            mime.Append(Base64Lines(Encoding.UTF8.GetBytes(Body ?? string.Empty)));
            foreach (Attachment attachment in Attachments)
            {
                mime.Append("--" + boundary + "\r\n");
                mime.Append("Content-Type: application/octet-stream; name=\"" + EncodeWord(attachment.FileName) + "\"\r\n");
                mime.Append("Content-Transfer-Encoding: base64\r\n");
                mime.Append("Content-Disposition: attachment; filename=\"" + EncodeWord(attachment.FileName) + "\"\r\n\r\n");
                mime.Append(Base64Lines(attachment.Content));
            }
            mime.Append("--" + boundary + "--\r\n");
            return mime.ToString();
        }

        private static string EncodeWord(string text)
        {
            return "=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(text)) + "?=";
        }

        private static string Base64Lines(byte[] bytes)
        {
            var base64 = Convert.ToBase64String(bytes);
            var lines = new StringBuilder();
            for (var i = 0; i < base64.Length; i += 76)
            {
                lines.Append(base64, i, Math.Min(76, base64.Length - i)).Append("\r\n");
            }
            return lines.ToString();
        }
    }
}
