/*
 * Describes an SMTP server that accepts EmailMessage submissions and exposes its name, version,
 * address book, and accepted-domain, remote-domain and IP settings.
 */
namespace Transport.Common
{
	using System;
	using Microsoft.Exchange.Data.Transport;
	using Microsoft.Exchange.Data.Transport.Email;

	public interface ISmtpServer
	{
		void SubmitMessage(EmailMessage message);
		AcceptedDomainCollection AcceptedDomains { get; }
		AddressBook AddressBook { get; }
		IPPermission IpPermission { get; }
		string Name { get; }
		RemoteDomainCollection RemoteDomains { get; }
		Version Version { get; }
	}
}
