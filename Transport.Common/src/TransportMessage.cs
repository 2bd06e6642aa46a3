/*
 * Exposes an Exchange MailItem through the message interfaces used by the scanning rules. Subject,
 * sender, recipients, size, dates and message ID are read from the mail item, while most setters
 * throw. SmtpTransportMessage adds read-only access to the SMTP session's HELO domain and last
 * external client IP.
 */
namespace Transport.Common
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using BusinessRules.Scanning.Transport;
  using Enterprise.Common;
  using global::InterceptorContext;
  using Microsoft.Exchange.Data.Mime;
  using Microsoft.Exchange.Data.Transport;
  using Microsoft.Exchange.Data.Transport.Email;
  using Microsoft.Exchange.Data.Transport.Smtp;

  /// <summary>
  /// A wrapper based on a MS Exchange MailItem object for message
  /// </summary>
  public class TransportMessage : ITransportMessage, IMessage
  {
    private string _to;
    private string _allRecipientEmailAddresses;
    private readonly string _serverName;

    public TransportMessage(MailItem mailItem, string serverName)
    {
      MailItem = Guard.GetNotNull(mailItem, "mailItem");
      // Both the mail item and a non-empty server name are required; ServerName later returns this
      // stored value.
      Guard.CheckNotEmpty(_serverName = serverName, "serverName");
    }

    protected MailItem MailItem { get; private set; }

    #region ITransportMessage Members

    public string Subject
    {
      get { return MailItem.Message.Subject; }
      set { MailItem.Message.Subject = value; }
    }

    public string From
    {
      get
      {
        // An invalid sender address yields an empty string rather than its text.
        return MailItem.FromAddress.IsValid ? 
          MailItem.FromAddress.ToString() : 
          string.Empty;
      }      
    }

    public string SentRepresentingEmailAddress
    {
      get { return From; }
      set
      {
        throw new NotSupportedException();
      }
    }

    public string To
    {
      get 
      {
        // Every read passes the current envelope recipient addresses to SetTo and then returns
        // _to, so the getter follows the recipient list at the time of the read.
        this.SetTo(GetRecipientsList());
        
        return _to;
      }
      set
      {
        _to = value;
      }
    }

    public string Cc
    {
      get { return string.Empty; }
      set
      {
        throw new NotImplementedException();
      }
    }

    public string AllRecipientEmailAddresses
    {
      get
      {
        // Follows the same pattern as To: recomputed from the envelope recipients on each read.
        this.SetAllRecipientEmailAddresses(GetRecipientsList());
        return _allRecipientEmailAddresses;
      }
      set
      {
        _allRecipientEmailAddresses = value;
      }
    }

    public long Size
    {
      get
      {
        // Opens a new read stream to get its length and disposes it.
        using (var mimeStream = MailItem.GetMimeReadStream())
        {
          // The size is the length of the full MIME content, headers included, not of the body
          // alone.
          return mimeStream.Length;
        }
      }
      set
      {
        throw new NotImplementedException();
      }
    }

    public string ServerName
    {
      get
      {
        return _serverName;
      }
      set
      {
        throw new NotImplementedException();
      }
    }

    public DateTime? SubmitTime
    {
      get
      {
        return MailItem.Message.Date;
      }
      set
      {
        throw new NotImplementedException();
      }
    }

    public DateTime? DeliveryTime
    {
      get
      {
        return MailItem.DateTimeReceived;
      }
      set
      {
        throw new NotImplementedException();
      }
    }

    public string MessageId
    {
      get
      {
        return MailItem.Message.MessageId;
      }
      set
      {
        throw new NotImplementedException();
      }
    }

    public MessageHeader[] Headers
    {
      get
      {
        // Reads always return an empty array, whatever headers were set before.
        return new MessageHeader[]{};
      }
      set
      {
        HeaderList headers  = MailItem.Message.MimeDocument.RootPart.Headers;
        // Each header is appended to the root MIME part and never replaces an existing one with
        // the same name, so setting the same header twice leaves two copies.
        foreach (var header in value)
		    {
          headers.AppendChild(new TextHeader(header.Name, header.Value));
		    }
      }
    }

    #endregion

    private string[] GetRecipientsList()
    {
      // Recipient addresses come from the envelope, not the To header; with two recipients, the
      // result holds both address strings in envelope order.
      var envelopeRecipients = new List<EnvelopeRecipient>(MailItem.Recipients);
      return envelopeRecipients.ConvertAll(r => r.Address.ToString()).ToArray();
    }
  }

  /// <summary>
  /// TransportMessage adapter which adds wrapping access to well known SMTP Session properties. 
  /// </summary>
  public class SmtpTransportMessage : TransportMessage, ISmtpTransportMessage
  {
    public SmtpTransportMessage(SmtpSession smtpSession, MailItem mailItem, string serverName)
      : base(mailItem, serverName)
    {
      SmtpSession = Guard.GetNotNull(smtpSession, "smtpSession");
    }

    protected SmtpSession SmtpSession { get; private set; }
    
    #region ISmtpTransportMessage Members

    public string SessionHelloDomain
    {
      get
      {
        return SmtpSession.HelloDomain;
      }
      set
      {
        throw new NotImplementedException();
      }
    }
    
    public string SessionClientAddress
    {
      get
      {
        // A session with no recorded external IP yields an empty string.
        return SmtpSession.LastExternalIPAddress == null ? string.Empty : SmtpSession.LastExternalIPAddress.ToString();
      }
      set
      {
        throw new NotImplementedException();
      }
    }    

    #endregion
  }
}
