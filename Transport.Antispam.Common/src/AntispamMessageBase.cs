using Enterprise.Common;
using Enterprise.Common.Logging;
using Microsoft.Exchange.Data.Transport;
using Transport.Common;

namespace Transport.Antispam.Common
{
	/// <summary>
	/// Abstraction for antispam message
	/// </summary>
	public abstract class AntispamMessageBase : TransportMessage, BusinessRules.Antispam.IAntispamMessage
	{
		/// <summary>
		/// Exchange's organisation-scoped spam confidence level header. The name must match exactly
		/// for the filter to read it.
		/// </summary>
		private const string SclHeaderName = "X-MS-Exchange-Organization-SCL";

		private readonly IComponentLogger _logger;

		/// <summary>
		/// Initializes a new instance of the <see cref="AntispamMessageBase"/> class.
		/// </summary>
		/// <param name="mailItem">The mail item.</param>
		/// <param name="serverName">Name of the server.</param>
		/// <param name="logger">The logger.</param>
		protected AntispamMessageBase(MailItem mailItem, string serverName, IComponentLogger logger)
			: base(mailItem, serverName)
		{
			// The logger is checked up front because both the Scl getter and setter pass it on.
			AdvancedGuard.CheckValuesNotNull(new { logger });
			_logger = logger;
		}

		/// <summary>
		/// Whether the connection was made by a trusted connector
		/// </summary>
		public abstract bool IsTrustedConnector { get; set; }

		/// <summary>
		/// All accepted domains of the organizations
		/// </summary>
		public abstract string AcceptedDomains { get; set; }

		/// <summary>
		/// Gets or sets the name of the connected client. From SmtpReceiveEventArgs.ConnectionContext.Sender.
		/// </summary>
		public abstract string SessionHelloDomain { get; set; }

		/// <summary>
		/// Gets or sets smtp client address. From SmtpReceiveEventArgs.ConnectionContext.Sender.Address
		/// </summary>
		public abstract string SessionClientAddress { get; set; }

		/// <summary>
		/// Gets or sets value of X-MS-Exchange-Organization-SCL header
		/// </summary>
		/// <value>
		/// The scl.
		/// </value>
		public string Scl
		{
			// The header is read from the root MIME part's header list, so a value set on a nested
			// part is never seen here. GetHeaderValue and SetHeaderValue are extension helpers
			// given the logger, so problems reading or writing the header are logged through this
			// class's logger.
			get { return MailItem.Message.MimeDocument.RootPart.Headers.GetHeaderValue(SclHeaderName, _logger); }
			set { MailItem.Message.MimeDocument.RootPart.Headers.SetHeaderValue(SclHeaderName, value, _logger); }
		}
	}
}
