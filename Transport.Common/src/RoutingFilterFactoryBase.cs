/*
 * Agent factory that builds a FilterFactory at construction; any failure is written to a startup
 * emergency logger and then rethrown. Routing agents are created by that filter factory, one per
 * SmtpServer, with each server wrapped in an SmtpServerAdapter. Close disposes the filter factory
 * before the base close.
 */
namespace Transport.Common
{
  using System;
  using Enterprise.Common;
  using Enterprise.Common.Logging;
  using Microsoft.Exchange.Data.Transport;
  using Microsoft.Exchange.Data.Transport.Routing;
  using global::InterceptorContext;
  using global::Common;
  

  public abstract class RoutingFilterFactoryBase : RoutingAgentFactory
  {
    private const string FilterId = "filter";
    private readonly IFilterFactory _filterFactory;

    protected RoutingFilterFactoryBase()
    {
      ClrBugWalkaround.DoWalkaround<MessageHandlerLoggerEvents>(); // avoid CLR Type Loader Lock

      // GetComponentName and GetContainerName are abstract calls made from this constructor.
      // Overrides therefore run before the derived constructor body and must not rely on fields it
      // sets.
      using (var startupEmergencyLogger = ProductStartupEnvironment.CreateStartupEmergencyLoggerInstance(GetComponentName()))
      {
        try
        {
          _filterFactory = new FilterFactory(FilterId, GetContainerName());
        }
        catch(Exception ex)
        {
          startupEmergencyLogger.Write(ex);
          throw;
        }
      }
    }

    public override RoutingAgent CreateAgent(SmtpServer smtpServer)
    {
      AdvancedGuard.CheckValuesNotNull(new {smtpServer});
      return _filterFactory.CreateFilter<RoutingAgent>(new SmtpServerAdapter(smtpServer));
    }

    public override void Close()
    {
      _filterFactory.Dispose();
      base.Close();
    }

    #region Protected methods

    protected abstract string GetComponentName();
    protected abstract string GetContainerName();

    #endregion
  }
}
