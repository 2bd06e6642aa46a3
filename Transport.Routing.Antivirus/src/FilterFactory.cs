namespace Transport.Routing.Antivirus
{
    using Transport.Common;
    
    /// <summary>
    /// Provides the ability to create instances of <see cref="Filter"/>
    /// </summary>
    public class FilterFactory : RoutingFilterFactoryBase
    {
        #region RoutingFilterFactoryBase overrides

        /// <summary>
        /// Gets the component name.
        /// </summary>
        /// <returns>Name for underlying component.</returns>
        protected override string GetComponentName()
        {
            // This name identifies the agent component to the factory base.
            return "AntivirusTransportAgent";
        }

        /// <summary>
        /// Gets the name of the container.
        /// </summary>
        /// <returns>The container name.</returns>
        protected override string GetContainerName()
        {
            // The value has the form "resource, assembly"; renaming the resource or the assembly
            // breaks container lookup.
            return "Transport.Antivirus.Factory.xml, ExchangeIntegration.Transport.Routing.Antivirus";
        }
        #endregion
    }
}
