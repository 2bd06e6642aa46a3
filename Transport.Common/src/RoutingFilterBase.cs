/*
 * Base routing agent that hooks the submitted-message event at construction and runs the derived
 * core handler inside a delay-counter timing scope. Any exception becomes an Error log entry
 * instead of reaching the transport. Derived classes supply the logger, handler, content factory
 * and core handling.
 */
namespace Transport.Common
{
  using System;
  using Enterprise.Common;
  using Enterprise.Common.Logging;
  using global::InterceptorContext;
  using global::Common.PerformanceCounters;
  using Microsoft.Exchange.Data.Transport;
  using Microsoft.Exchange.Data.Transport.Routing;


  public abstract class RoutingFilterBase : RoutingAgent
  {
    public string ExceptionMessageFormat { get; set; }

    public IStopwatchCounter DelayCounter { get; set; }

    protected ISmtpServer _smtpServer;

    protected RoutingFilterBase(ISmtpServer smtpServer)
    {
      AdvancedGuard.CheckValuesNotNull(new {smtpServer});

      _smtpServer = smtpServer;
      
      this.OnSubmittedMessage += SubmittedMessageHandler;
    }

    protected IComponentLogger Logger
    {
      get
      {
        return Guard.GetNotNull(GetLogger(), () => new InvalidOperationException("GetLogger() returned null"));
      }
    }

    protected abstract IComponentLogger GetLogger();
    
    protected abstract IMessageHandler GetHandler();

    protected abstract IStoredMessageContentFactory GetContentProviderFactory();    

    protected abstract void SubmittedMessageHandlerCore(SubmittedMessageEventSource source, QueuedMessageEventArgs eventArgs);

    private void SubmittedMessageHandler(SubmittedMessageEventSource source, QueuedMessageEventArgs eventArgs)
    {
      Guard.CheckNotNull(eventArgs, "eventArgs");
      Guard.CheckNotNull(source, "source");

      // The subject is read before timing starts so the log entry can name the message; it stays
      // empty if reading the subject itself throws.
      var messageSubject = string.Empty;

      try
      {
        messageSubject = eventArgs.MailItem.Message.Subject;
        // If DelayCounter is null, the resulting exception is caught below and logged, and the
        // core handler does not run.
        using (DelayCounter.Start())
        {
          SubmittedMessageHandlerCore(source, eventArgs);
        }
      }
      catch (Exception exception)
      {
        // The format receives the subject as {0} and the exception as {1}; when no format is set,
        // an empty message is logged.
        string message = string.Format(ExceptionMessageFormat ?? string.Empty, messageSubject, exception);
        Logger.Write(EventSeverity.Error, message);
      }
    }
  }
}
