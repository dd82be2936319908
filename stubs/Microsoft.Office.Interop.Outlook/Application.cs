// Stand-in for Outlook's interop assembly (Microsoft.Office.Interop.Outlook): an Outlook
// application without accounts whose mail items are kept in its outbox; a displayed mail is
// written as an unsent .eml draft and opened with the program registered for .eml files.
namespace Microsoft.Office.Interop.Outlook
{
    using System.Collections;
    using System.Collections.Generic;

    public enum OlItemType
    {
        olMailItem = 0
    }

    /// <summary>
    /// The Outlook application. Every instance shares one session and one outbox, as every
    /// automation object shares the one running Outlook.
    /// </summary>
    public class Application
    {
        private static readonly NameSpace session = new NameSpace();
        private static readonly List<MailItem> outbox = new List<MailItem>();

        public NameSpace Session => session;

        /// <summary>
        /// The mail items sent through this Outlook.
        /// </summary>
        public static IReadOnlyList<MailItem> Outbox
        {
            get
            {
                lock (outbox)
                {
                    return outbox.ToArray();
                }
            }
        }

        /// <summary>
        /// The stand-in has only the "MAPI" namespace, which is the session.
        /// </summary>
        public NameSpace GetNamespace(string type)
        {
            return session;
        }

        public object CreateItem(OlItemType itemType)
        {
            return new MailItemClass(this);
        }

        internal void Queue(MailItem mailItem)
        {
            lock (outbox)
            {
                outbox.Add(mailItem);
            }
        }
    }

    public class NameSpace
    {
        /// <summary>
        /// No e-mail account is set up in the stand-in, so mails go out through the default one.
        /// </summary>
        public Accounts Accounts { get; } = new Accounts();
    }

    public class Accounts : IEnumerable
    {
        private readonly List<Account> accounts = new List<Account>();

        public int Count => accounts.Count;

        public IEnumerator GetEnumerator()
        {
            return accounts.GetEnumerator();
        }
    }

    public class Account
    {
        public Account(string smtpAddress)
        {
            SmtpAddress = smtpAddress;
        }

        public string SmtpAddress { get; }
    }
}
