/*
 * Declares an antispam processor whose only member is an empty constructor.
 */
namespace Transport.Smtp.Antispam
{
    public class EmergencyAntispamTransportProcessor : EmergencyTransportProcessor, BusinessRules.Antispam.IAntispamMessageProcessor, InterceptorContext.IMessageProcessor
    {
        public EmergencyAntispamTransportProcessor()
        {
        }
    }
}
