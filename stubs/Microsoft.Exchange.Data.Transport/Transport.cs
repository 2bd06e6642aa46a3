// Stand-in for Exchange's transport agent API (mail items and the server): only the members this project calls.
namespace Microsoft.Exchange.Data.Transport
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Microsoft.Exchange.Data.Transport.Email;

    /// <summary>
    /// An SMTP address.
    /// </summary>
    public struct RoutingAddress
    {
        private readonly string _address;

        public RoutingAddress(string address)
        {
            _address = address;
        }

        public bool IsValid
        {
            get { return _address != null && _address.IndexOf('@') > 0 && _address.IndexOf('@') < _address.Length - 1; }
        }

        public string DomainPart
        {
            get { return IsValid ? _address.Substring(_address.IndexOf('@') + 1) : null; }
        }

        public override string ToString()
        {
            return _address ?? string.Empty;
        }
    }

    /// <summary>
    /// A recipient of the envelope.
    /// </summary>
    public class EnvelopeRecipient
    {
        public EnvelopeRecipient(RoutingAddress address)
        {
            Address = address;
        }

        public RoutingAddress Address { get; private set; }
    }

    /// <summary>
    /// A message in transport: its envelope and its MIME content.
    /// </summary>
    public class MailItem
    {
        public MailItem(string fromAddress, IEnumerable<string> recipients, byte[] mime)
        {
            FromAddress = new RoutingAddress(fromAddress);
            Recipients = recipients.Select(recipient => new EnvelopeRecipient(new RoutingAddress(recipient))).ToList();
            Message = new EmailMessage(mime);
            DateTimeReceived = DateTime.UtcNow;
        }

        public RoutingAddress FromAddress { get; private set; }

        public IList<EnvelopeRecipient> Recipients { get; private set; }

        public EmailMessage Message { get; private set; }

        public DateTime DateTimeReceived { get; private set; }

        public Stream GetMimeReadStream()
        {
            return new MemoryStream(Message.ToBytes(), false);
        }

        public Stream GetMimeWriteStream()
        {
            return new MimeWriteStream(Message);
        }

        /// <summary>
        /// Replaces the message's content with what was written, when disposed.
        /// </summary>
        private sealed class MimeWriteStream : MemoryStream
        {
            private EmailMessage _message;

            public MimeWriteStream(EmailMessage message)
            {
                _message = message;
            }

            protected override void Dispose(bool disposing)
            {
                _message?.Load(ToArray());
                _message = null;
                base.Dispose(disposing);
            }
        }
    }

    /// <summary>
    /// A domain the organization accepts mail for.
    /// </summary>
    public class AcceptedDomain
    {
        public string NameSpecification { get; set; }
    }

    /// <summary>
    /// The accepted domains.
    /// </summary>
    public class AcceptedDomainCollection : List<AcceptedDomain>
    {
    }

    /// <summary>
    /// The address book (empty here).
    /// </summary>
    public class AddressBook
    {
    }

    /// <summary>
    /// The IP permissions (empty here).
    /// </summary>
    public class IPPermission
    {
    }

    /// <summary>
    /// The remote domains (empty here).
    /// </summary>
    public class RemoteDomainCollection
    {
    }

    /// <summary>
    /// The transport server that hosts the agents.
    /// </summary>
    public class SmtpServer
    {
        public SmtpServer(string name, params string[] acceptedDomains)
        {
            Name = name;
            AcceptedDomains = new AcceptedDomainCollection();
            AcceptedDomains.AddRange(acceptedDomains.Select(domain => new AcceptedDomain { NameSpecification = domain }));
        }

        public string Name { get; private set; }

        public AcceptedDomainCollection AcceptedDomains { get; private set; }

        public AddressBook AddressBook { get; } = new AddressBook();

        public IPPermission IPPermission { get; } = new IPPermission();

        public RemoteDomainCollection RemoteDomains { get; } = new RemoteDomainCollection();

        public Version Version { get; } = new Version(1, 0);

        public IList<EmailMessage> SubmittedMessages { get; } = new List<EmailMessage>();

        public void SubmitMessage(EmailMessage message)
        {
            SubmittedMessages.Add(message);
        }
    }
}
