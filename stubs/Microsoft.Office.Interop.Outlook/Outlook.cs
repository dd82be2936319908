// Stand-in for Outlook's interop assembly (Microsoft.Office.Interop.Outlook), holding what MailAPI
// calls: an Outlook without e-mail accounts, whose mail items are neither sent nor shown.
namespace Microsoft.Office.Interop.Outlook
{
    using System.Collections;

    /// <summary>
    /// Imitates the Outlook objects that mail code uses, with no accounts and with mail items that
    /// are never sent or shown.
    /// </summary>
    public enum OlItemType
    {
        olMailItem = 0
    }

    public class Application
    {
        public NameSpace Session { get; } = new NameSpace();

        public NameSpace GetNamespace(string type)
        {
            return Session;
        }

        public object CreateItem(OlItemType itemType)
        {
            return new MailItem();
        }
    }

    public class NameSpace
    {
        public Accounts Accounts { get; } = new Accounts();
    }

    public class Accounts : IEnumerable
    {
        public IEnumerator GetEnumerator()
        {
            return new Account[0].GetEnumerator();
        }
    }

    public class Account
    {
        public string SmtpAddress { get; set; }
    }

    public class Attachments
    {
        public object Add(object Source, object Type, object Position, object DisplayName)
        {
            return null;
        }
    }

    public class MailItem
    {
        public Account SendUsingAccount { get; set; }
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public Attachments Attachments { get; } = new Attachments();

        /// <summary>
        /// This stub does nothing here, unlike Outlook, which sends the item.
        /// </summary>
        public void Send()
        {
        }

        public void Display(object Modal)
        {
        }
    }
}
