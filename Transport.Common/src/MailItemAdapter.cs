/*
 * Adapts an Exchange MailItem to IMailItem by forwarding stream requests to its MIME read and
 * write streams; a null mail item is rejected at construction.
 */
namespace Transport.Common
{
  using System.IO;
  using Enterprise.Common;
  using Microsoft.Exchange.Data.Transport;


  public sealed class MailItemAdapter : IMailItem
  {
    private readonly MailItem _mailItem;

    public MailItemAdapter(MailItem mailItem)
    {
      AdvancedGuard.CheckValuesNotNull(new {mailItem});
      _mailItem = mailItem;
    }

    #region IMailItem Members

    public Stream GetReadStream()
    {
      return _mailItem.GetMimeReadStream();
    }

    public Stream GetWriteStream()
    {
      return _mailItem.GetMimeWriteStream();
    }

    #endregion
  }
}
