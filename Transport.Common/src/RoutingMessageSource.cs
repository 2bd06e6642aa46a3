/*
 * Wraps a queued message event source for IMessageSource; Block and Delete both delete the message
 * through that source, which must be non-null.
 */
namespace Transport.Common
{
  using Enterprise.Common;
  using Microsoft.Exchange.Data.Transport;
  using Microsoft.Exchange.Data.Transport.Routing;
  using global::InterceptorContext;


  public class RoutingMessageSource : IMessageSource
  {
    private readonly QueuedMessageEventSource _source;

    public RoutingMessageSource(QueuedMessageEventSource source)
    {
      _source = Guard.GetNotNull(source, "source");
    }

    #region IMessageSource Members

    public void Block()
    {
      _source.Delete();
    }

    public void Delete()
    {
      _source.Delete();
    }    

    #endregion
  }
}
