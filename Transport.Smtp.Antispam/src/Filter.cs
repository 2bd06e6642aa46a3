/*
 * Abstract SMTP receive agent that runs antispam handling once a message's data has fully arrived.
 * Subclasses supply the logger, handler and stored-content factory. For each message, the handler
 * receives an AntispamMessage, a MessageSource wrapping the event source, and content built from
 * the mail item. Any exception is logged instead of being rethrown.
 */
using Enterprise.Common;
using Enterprise.Common.Logging;
using InterceptorContext;
using Microsoft.Exchange.Data;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Smtp;
using Transport.Common;

namespace Transport.Smtp.Antispam
{
    public abstract class Filter : SmtpReceiveAgent
    {
        private readonly ISmtpServer _smtpServer;

        protected abstract IComponentLogger GetLogger();

        protected abstract IMessageHandler GetHandler();

        protected abstract IStoredMessageContentFactory GetContentProviderFactory();

        protected Filter(ISmtpServer smtpServer)
        {
            this._smtpServer = Guard.GetNotNull(smtpServer, "smtpServer");
            // Subscribing here means every constructed filter handles end-of-data without further
            // setup.
            this.OnEndOfData += EndOfDataHandler;
        }

        public global::Common.PerformanceCounters.IStopwatchCounter DelayCounter { get; set; }

        private void EndOfDataHandler(ReceiveMessageEventSource source, EndOfDataEventArgs eventArgs)
        {
            try
            {
                Guard.CheckNotNull(eventArgs, "eventArgs");
                Guard.CheckNotNull(source, "source");
                // DelayCounter has no default value, so it must be assigned before the first
                // message arrives.
                using (this.DelayCounter.Start())
                {
                    var handler = this.GetHandler();

                    // The content is disposed as soon as HandleMessage returns, so the handler
                    // must not keep it.
                    using (IStoredMessageContent messageContent =
                         this.GetContentProviderFactory()
                         .Create(new MailItemAdapter(eventArgs.MailItem)))
                    {


                        handler.HandleMessage(
                            new AntispamMessage(eventArgs.SmtpSession, eventArgs.MailItem, this._smtpServer, this.Logger),
                            new MessageSource(source),
                            messageContent);
                    }
                }
            }
            catch (System.Exception exception)
            {
                // The subject fills placeholder {0} and the exception fills {1}; a null format
                // yields an empty log message.
                var exceptionMessage = string.Format(
                    ExceptionMessageFormat ?? string.Empty,
                    eventArgs.MailItem.Message.Subject,
                    exception);

                this.Logger.Write(EventSeverity.Error, exceptionMessage);

            }
        }

        private IComponentLogger Logger
        {
            get
            {
                // GetLogger is called on every access, and a null result throws
                // InvalidOperationException.
                return Guard.GetNotNull(GetLogger(), () => new System.InvalidOperationException("GetLogger() returned null"));
            }
        }

        public string ExceptionMessageFormat { get; set; }
    }
}
