namespace BusinessRules.Scanning.Transport
{
    using System;
    using InterceptorContext;

    /// <summary>
    /// A header of a message.
    /// </summary>
    public class MessageHeader
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// A message in transport, as the processors see it.
    /// </summary>
    public interface ITransportMessage
    {
        string Subject { get; set; }

        string From { get; }

        string SentRepresentingEmailAddress { get; set; }

        string To { get; set; }

        string Cc { get; set; }

        string AllRecipientEmailAddresses { get; set; }

        long Size { get; set; }

        string ServerName { get; set; }

        DateTime? SubmitTime { get; set; }

        DateTime? DeliveryTime { get; set; }

        string MessageId { get; set; }

        MessageHeader[] Headers { get; set; }
    }

    /// <summary>
    /// A message received in an SMTP session.
    /// </summary>
    public interface ISmtpTransportMessage : ITransportMessage
    {
        string SessionHelloDomain { get; set; }

        string SessionClientAddress { get; set; }
    }

    /// <summary>
    /// A plain settable transport message.
    /// </summary>
    public class TransportMessage : ITransportMessage
    {
        public string Subject { get; set; }

        public string From { get; set; }

        public string SentRepresentingEmailAddress { get; set; }

        public string To { get; set; }

        public string Cc { get; set; }

        public string AllRecipientEmailAddresses { get; set; }

        public long Size { get; set; }

        public string ServerName { get; set; }

        public DateTime? SubmitTime { get; set; }

        public DateTime? DeliveryTime { get; set; }

        public string MessageId { get; set; }

        public MessageHeader[] Headers { get; set; }
    }

    /// <summary>
    /// Makes the header that carries the interceptor status.
    /// </summary>
    public class InterceptorStatusHeaderFactory
    {
        public string HeaderName { get; set; }

        public MessageHeader Create(InterceptorStatus status)
        {
            return new MessageHeader { Name = HeaderName, Value = status.ToString() };
        }
    }

    /// <summary>
    /// Sets the recipient fields from address lists.
    /// </summary>
    public static class TransportMessageExtension
    {
        public static void SetTo(this ITransportMessage message, string[] addresses)
        {
            message.To = string.Join(";", addresses);
        }

        public static void SetAllRecipientEmailAddresses(this ITransportMessage message, string[] addresses)
        {
            message.AllRecipientEmailAddresses = string.Join(";", addresses);
        }
    }
}

namespace BusinessRules.Antispam
{
    using BusinessRules.Scanning.Transport;
    using InterceptorContext;

    /// <summary>
    /// A message checked for spam.
    /// </summary>
    public interface IAntispamMessage : ISmtpTransportMessage
    {
        bool IsTrustedConnector { get; set; }

        string AcceptedDomains { get; set; }

        string Scl { get; set; }
    }

    /// <summary>
    /// Processes antispam messages.
    /// </summary>
    public interface IAntispamMessageProcessor : IMessageProcessor
    {
    }

    /// <summary>
    /// Sets the accepted domains from a list.
    /// </summary>
    public static class AntispamMessageExtension
    {
        public static void SetAcceptedDomains(this IAntispamMessage message, string[] domains)
        {
            message.AcceptedDomains = string.Join(";", domains);
        }
    }
}

namespace Transport.Antivirus.Interfaces
{
    using BusinessRules.Scanning.Transport;
    using InterceptorContext;

    /// <summary>
    /// A message scanned for viruses, with its AV stamp.
    /// </summary>
    public interface IAntivirusTransportMessage : ITransportMessage
    {
        uint AntivirusStamp { get; set; }
    }

    /// <summary>
    /// Processes antivirus messages.
    /// </summary>
    public interface IAntivirusTransportProcessor : IMessageProcessor
    {
    }
}
