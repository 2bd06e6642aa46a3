using System.IO;
using System.Reflection;
using Enterprise.Common;
using Enterprise.Common.Helpers;
using Enterprise.Common.Logging;
using Microsoft.Exchange.Data.Transport;
using Microsoft.Exchange.Data.Transport.Smtp;
using InterceptorContext;
using Transport.Common;

namespace Transport.Smtp.Antispam
{
    /// <summary>
    /// Responsible for creating filter instances
    /// </summary>
    public sealed class FilterFactory : SmtpReceiveAgentFactory
    {
        /// <summary>
        /// Filter id and container name are passed to InterceptorContext.FilterFactory, which
        /// builds the filters.
        /// </summary>
        private const string FilterId = "filter";
        private const string AntispamComponentName = "AntispamTransportAgent";
        private const string AntispamTransportContainerName
            = "Transport.Antispam.Factory.xml, ExchangeIntegration.Transport.Smtp.Antispam";
        private readonly IFilterFactory _filterFactory;

        public FilterFactory()
        {
            // This is a work around for top level assemblies. New releases of the CLR (4.0, 4.5+) have
            // more restrictions on loading. Cause dependent assemblies not be be found. This triggers assembly to be
            // loaded  at the top and is sufficient enough for the CLR to then be able to find it
            global::Common.ClrBugWalkaround.DoWalkaround<MessageHandlerLoggerEvents>();
            // Must run before the filter factory is built, so the common assembly is already
            // loaded from this assembly's folder when the container resolves types.
            LoadTransportAntispamCommonAssembly();
            // The emergency logger records a construction failure before it is rethrown, since no
            // normal logger exists yet.
            using (var emergencyLogger = global::Common.ProductStartupEnvironment.CreateStartupEmergencyLoggerInstance(AntispamComponentName))
            {
                try
                {

                    this._filterFactory = new InterceptorContext.FilterFactory(FilterId, AntispamTransportContainerName);

                }
                catch (System.Exception e)
                {
                    emergencyLogger.Write(e);
                    throw;
                }
            }
        }


        /// <summary>
        /// Creates a new SmtpReceiveAgent filter instance.
        /// </summary>
        /// <param name="smtpServer">The SmtpServer object of Exchange.</param>
        /// <returns>The SmtpReceiveAgent object</returns>
        public override SmtpReceiveAgent CreateAgent(SmtpServer smtpServer)
        {
            // Checks smtpServer against null before it is wrapped in the adapter passed to the
            // inner factory.
            Enterprise.Common.AdvancedGuard.CheckValuesNotNull(new { smtpServer });
            return this._filterFactory.CreateFilter<SmtpReceiveAgent>(new SmtpServerAdapter(smtpServer));
        }

        public override void Close()
        {
            // Disposes the inner factory before the base class closes.
            this._filterFactory.Dispose();
            base.Close();
        }

        private static void LoadTransportAntispamCommonAssembly()
        {
                // LoadFrom uses the full path beside the executing assembly, not the normal
                // probing paths.
                Assembly.LoadFrom(Path.Combine(PathHelper.GetExecutingAssemblyDirectoryFullPath(), "Transport.Antispam.Common.dll"));
        }
    }
}
