namespace Transport.Routing.Antivirus
{
    using Enterprise.Common;
    using Enterprise.Common.Logging;
    using Transport.Antivirus.Interfaces;
    using Transport.Common;
    using Microsoft.Exchange.Data.Transport;
    using Microsoft.Exchange.Data.Transport.Routing;
    using Microsoft.Exchange.Data.Mime;

    /// <summary>
    /// Implements <see cref="IAntivirusTransportMessage"/> through <see cref="MailItem"/> class.
    /// </summary>
    internal class AntivirusTransportMessage : TransportMessage, IAntivirusTransportMessage
    {
        /// <summary>
        /// The name of the vendor who is "stamping" this message.
        /// </summary>
        private readonly string _vendorName;

        /// <summary>
        /// The logger.
        /// </summary>
        private readonly IComponentLogger _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="AntivirusTransportMessage" /> class.
        /// </summary>
        /// <param name="mailItem">Mail item.</param>
        /// <param name="serverName">Transport server name which processes the message.</param>
        /// <param name="vendorName">Name of the vendor.</param>
        /// <param name="logger">Logger.</param>
        public AntivirusTransportMessage(MailItem mailItem, string serverName, string vendorName, IComponentLogger logger) : base(mailItem, serverName)
        {
            // The logger is checked before the vendor name, so a missing logger is reported first.
            AdvancedGuard.CheckValuesNotNull(new { logger });
            this._logger = logger;
            
            // The vendor name is assigned and validated in one step; an empty name fails
            // construction because every stamp header is matched on it.
            Guard.CheckNotEmpty(this._vendorName = vendorName, "vendorName");
        }

        #region IAntivirusTransportMessage Members

        /// <summary>
        /// Gets or sets antivirus stamp for
        /// this message.
        /// </summary>
        public uint AntivirusStamp 
        {
            get
            {
                // A fresh stamp reader is built on each access, so every read reflects the root
                // part's headers as they are now.
                return new AntivirusStamp(this.MailItem.Message.MimeDocument.RootPart.Headers, _vendorName, _logger).StampValue;
            }

            set
            {
                // The setter works directly on the root part's live header list, so the change
                // goes into the message itself.
                new AntivirusStamp(this.MailItem.Message.MimeDocument.RootPart.Headers, _vendorName, _logger).StampValue = value;
            }
        }

        #endregion
    }
}
