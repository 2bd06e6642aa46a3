/*
 * Adapts an Exchange SmtpServer to ISmtpServer: message submission and the read-only server
 * properties are all forwarded to the wrapped instance, which is required to be non-null at
 * construction.
 */
namespace Transport.Common
{
  using System;
  using Enterprise.Common;
  using Microsoft.Exchange.Data.Transport;
  using Microsoft.Exchange.Data.Transport.Email;

  
  public class SmtpServerAdapter : ISmtpServer
  {
    private readonly SmtpServer _smtpServer;

    public SmtpServerAdapter(SmtpServer smtpServer)
    {
      _smtpServer = Guard.GetNotNull(smtpServer, "smtpServer");
    }

    #region ISmtpServer Members

    /// <summary>
    /// The message is passed straight to the server with no checks, so any failure comes from the
    /// server call itself.
    /// </summary>
    public void SubmitMessage(EmailMessage message)
    {
      _smtpServer.SubmitMessage(message);
    }

    #endregion

    #region Microsoft.Exchange.Data.Transport.SmtpServer Proxy

    public AcceptedDomainCollection AcceptedDomains
    {
      get 
      { 
        return _smtpServer.AcceptedDomains; 
      }
    }

    public AddressBook AddressBook
    {
      get { return _smtpServer.AddressBook; }
    }

    public IPPermission IpPermission
    {
      get 
      { 
        return _smtpServer.IPPermission; 
      }
    }

    public string Name
    {
      get
      { 
        return _smtpServer.Name; 
      }
    }

    public RemoteDomainCollection RemoteDomains
    {
      get
      { 
        return _smtpServer.RemoteDomains; 
      }
    }

    public Version Version
    {
      get
      { 
        return _smtpServer.Version; 
      }
    }

    #endregion
  }
}
