/*
 * Adapts an Exchange SMTP session and mail item to the antispam message model used by the business
 * rules. The constructor passes the mail item, server name and logger to the base class. It then
 * loads the accepted domains from each of the server's accepted domain name specifications. The
 * session-derived properties read live from the stored SmtpSession, and their setters throw
 * NotSupportedException.
 */
using System;
using System.Linq;
using BusinessRules.Antispam;
using Enterprise.Common;
using Enterprise.Common.Logging;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Smtp;
using Transport.Antispam.Common;
using Transport.Common;

namespace Transport.Smtp.Antispam
{
    public class AntispamMessage : AntispamMessageBase
    {
        public AntispamMessage(
            SmtpSession smtpSession,
            MailItem mailItem,
            ISmtpServer server,
            IComponentLogger logger)
            : base(mailItem, Guard.GetNotNull(server, "server").Name, logger)
        {
            this.SetAcceptedDomains(
                server.AcceptedDomains.Select(acceptedDomain => acceptedDomain.NameSpecification).ToArray());
            this.SmtpSession = Guard.GetNotNull(smtpSession, "smtpSession");
        }

        public override string SessionHelloDomain
        {
            get
            {
                return this.SmtpSession.HelloDomain;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override string SessionClientAddress
        {
            get
            {
                // When the session has no recorded external IP address, this returns an empty
                // string rather than null.
                if (this.SmtpSession.LastExternalIPAddress == null)
                {
                    return string.Empty;
                }

                return this.SmtpSession.LastExternalIPAddress.ToString();
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        protected SmtpSession SmtpSession { get; private set; }

        public override bool IsTrustedConnector
        {
            get
            {
                // A connection counts as trusted exactly when the session is flagged to bypass
                // antispam.
                return this.SmtpSession.AntispamBypass;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override string AcceptedDomains { get; set; }
    }
}
