using Enterprise.Common;
using InterceptorContext;
using Microsoft.Exchange.Data.Transport.Smtp;

namespace Transport.Smtp.Antispam
{
    /// <summary>
    /// A Message source that wraps SMTP-specific behavior (rejecting mail with a proper response) when the filter decides to block/delete mail.
    /// </summary>
    internal class MessageSource : IMessageSource
    {
        /// <summary>
        /// Replies 250 OK, so the sender sees success while the message is dropped.
        /// </summary>
        static readonly SmtpResponse SilentRejectResponse = new SmtpResponse(
            "250",
            string.Empty,
            "OK");

        /// <summary>
        /// Replies 500, so the sender sees a refusal.
        /// </summary>
        static readonly SmtpResponse NormalRejectResponse = new SmtpResponse(
            "500",
            string.Empty,
            "Message rejected");

        readonly ReceiveMessageEventSource _source;

        public MessageSource(ReceiveMessageEventSource source)
        {
            this._source = Guard.GetNotNull(source, "source");
        }

        public void Block()
        {
            this._source.RejectMessage(MessageSource.NormalRejectResponse);
        }

        public void Delete()
        {
            this._source.RejectMessage(MessageSource.SilentRejectResponse);
        }
    }
}
