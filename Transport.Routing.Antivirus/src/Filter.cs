namespace Transport.Routing.Antivirus
{
    using InterceptorContext;
    using Transport.Common;
    using Microsoft.Exchange.Data.Transport.Routing;

    /// <summary>
    /// Provides filtering capabilities of a transport agent.
    /// </summary>
    public abstract class Filter : RoutingFilterBase
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Filter" /> class.
        /// </summary>
        /// <param name="smtpServer">Transport SMTP server which processes the message.</param>
        protected Filter(ISmtpServer smtpServer) : base(smtpServer)
        {
        }

        /// <summary>
        /// Gets or sets the name of the vendor.
        /// </summary>
        /// <value>
        /// The name of the vendor.
        /// </value>
        public string VendorName { get; set; }

        #region RoutingFilterBase overrides

        /// <summary>
        /// Processes the submitted message core.
        /// </summary>
        /// <param name="source">Transport message processing source.</param>
        /// <param name="eventArgs">Details about submitted message.</param>
        protected override void SubmittedMessageHandlerCore(SubmittedMessageEventSource source, QueuedMessageEventArgs eventArgs)
        {
            // The handler is obtained before the content provider is created, so a failure there
            // leaves nothing to dispose.
            var handler = GetHandler();
            // The content provider is disposed as soon as the handler returns or throws, so it
            // cannot outlive this event.
            using (var messageContent = GetContentProviderFactory().Create(new MailItemAdapter(eventArgs.MailItem)))
            {
                handler.HandleMessage(CreateHandlerMessage(eventArgs), new RoutingMessageSource(source), messageContent);
            }
        }

        /// <summary>
        /// Creates message instance for handler code base operations.
        /// </summary>
        /// <param name="eventArgs">Event data.</param>
        /// <returns>Instance which implements <see cref="IMessage"/>interface to be passed to handler.</returns>
        private IMessage CreateHandlerMessage(QueuedMessageEventArgs eventArgs)
        {
            // VendorName is settable and has no default here; if it is still empty when a message
            // arrives, the message constructor throws and the submitted event fails.
            return new AntivirusTransportMessage(eventArgs.MailItem, _smtpServer.Name, VendorName, Logger);
        }

        #endregion
    }
}
