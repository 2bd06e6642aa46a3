/*
 * Fallback message processor that marks a message as failed without changing its content, adding a
 * single interceptor status header that reports emergency internal processing.
 */
namespace Transport
{
    using Enterprise.Common;
    using Enterprise.Common.XmlSerialization;
    using global::InterceptorContext;
    using Transport = global::BusinessRules.Scanning.Transport;


    public class EmergencyTransportProcessor : EmergencyMessageProcessor, IMessageProcessor
    {
        public Transport.InterceptorStatusHeaderFactory InterceptorStatusHeaderFactory { get; set; }

        public IXmlSerializerProvider XmlSerializerProvider { get; set; }

        #region IMessageProcessor Members

        ProcessResult IMessageProcessor.Process(MessageContext context)
        {
            // Context properties are applied to a fresh message so the header assignment below
            // shows up as a changed property; XmlSerializerProvider must be set or the guard
            // throws.
            var xmlSerializerProvider = Guard.GetNotNull(XmlSerializerProvider, "XmlSerializerProvider");
            var message = new Transport.TransportMessage();
            context.Properties.ApplyTo(message, xmlSerializerProvider);
            message.Headers = new[]
                {
                    InterceptorStatusHeaderFactory.Create(InterceptorStatus.InternalProcessingEmergency)
                };

            var result = new ProcessResult {UpdateContent = false, Failed = true, ResultCore = base.FallbackResult };
            result.ResultCore.ModifiedProperties = context.Properties.ExtractChangedProperties(message, xmlSerializerProvider);
            return result;
        }

        #endregion
    }
}
