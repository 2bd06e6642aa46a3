// Stand-in for Exchange's transport agent API (agents, their events and factories): only the members this project calls.
namespace Microsoft.Exchange.Data.Transport.Routing
{
    /// <summary>
    /// The source of a queued message event; records a deletion.
    /// </summary>
    public class QueuedMessageEventSource
    {
        public bool Deleted { get; private set; }

        public void Delete()
        {
            Deleted = true;
        }
    }

    /// <summary>
    /// The source of a submitted message event.
    /// </summary>
    public class SubmittedMessageEventSource : QueuedMessageEventSource
    {
    }

    /// <summary>
    /// The data of a queued message event.
    /// </summary>
    public class QueuedMessageEventArgs
    {
        public QueuedMessageEventArgs(MailItem mailItem)
        {
            MailItem = mailItem;
        }

        public MailItem MailItem { get; private set; }
    }

    /// <summary>
    /// Handles the submitted message event.
    /// </summary>
    public delegate void SubmittedMessageEventHandler(SubmittedMessageEventSource source, QueuedMessageEventArgs e);

    /// <summary>
    /// An agent of the routing stage.
    /// </summary>
    public abstract class RoutingAgent
    {
        public event SubmittedMessageEventHandler OnSubmittedMessage;

        /// <summary>
        /// The host's part: raises the submitted message event and gives its source back.
        /// </summary>
        public SubmittedMessageEventSource RaiseSubmittedMessage(MailItem mailItem)
        {
            var source = new SubmittedMessageEventSource();
            OnSubmittedMessage?.Invoke(source, new QueuedMessageEventArgs(mailItem));
            return source;
        }
    }

    /// <summary>
    /// Creates routing agents.
    /// </summary>
    public abstract class RoutingAgentFactory
    {
        public abstract RoutingAgent CreateAgent(SmtpServer server);

        public virtual void Close()
        {
        }
    }
}

namespace Microsoft.Exchange.Data.Transport.Smtp
{
    using System.Linq;
    using System.Net;

    /// <summary>
    /// An SMTP session.
    /// </summary>
    public class SmtpSession
    {
        public string HelloDomain { get; set; }

        public IPAddress LastExternalIPAddress { get; set; }

        public bool AntispamBypass { get; set; }
    }

    /// <summary>
    /// An SMTP response.
    /// </summary>
    public class SmtpResponse
    {
        public SmtpResponse(string statusCode, string enhancedStatusCode, string statusText)
        {
            StatusCode = statusCode;
            EnhancedStatusCode = enhancedStatusCode;
            StatusText = statusText;
        }

        public string StatusCode { get; private set; }

        public string EnhancedStatusCode { get; private set; }

        public string StatusText { get; private set; }

        public override string ToString()
        {
            return string.Join(" ", new[] { StatusCode, EnhancedStatusCode, StatusText }.Where(part => !string.IsNullOrEmpty(part)));
        }
    }

    /// <summary>
    /// The source of a receive event; records the rejection response.
    /// </summary>
    public class ReceiveMessageEventSource
    {
        public SmtpResponse Response { get; private set; }

        public void RejectMessage(SmtpResponse response)
        {
            Response = response;
        }
    }

    /// <summary>
    /// The data of the end of data event.
    /// </summary>
    public class EndOfDataEventArgs
    {
        public EndOfDataEventArgs(SmtpSession smtpSession, MailItem mailItem)
        {
            SmtpSession = smtpSession;
            MailItem = mailItem;
        }

        public SmtpSession SmtpSession { get; private set; }

        public MailItem MailItem { get; private set; }
    }

    /// <summary>
    /// Handles the end of data event.
    /// </summary>
    public delegate void EndOfDataEventHandler(ReceiveMessageEventSource source, EndOfDataEventArgs e);

    /// <summary>
    /// An agent of the SMTP receive stage.
    /// </summary>
    public abstract class SmtpReceiveAgent
    {
        public event EndOfDataEventHandler OnEndOfData;

        /// <summary>
        /// The host's part: raises the end of data event and gives its source back.
        /// </summary>
        public ReceiveMessageEventSource RaiseEndOfData(SmtpSession smtpSession, MailItem mailItem)
        {
            var source = new ReceiveMessageEventSource();
            OnEndOfData?.Invoke(source, new EndOfDataEventArgs(smtpSession, mailItem));
            return source;
        }
    }

    /// <summary>
    /// Creates SMTP receive agents.
    /// </summary>
    public abstract class SmtpReceiveAgentFactory
    {
        public abstract SmtpReceiveAgent CreateAgent(SmtpServer server);

        public virtual void Close()
        {
        }
    }
}
