namespace Transport.Routing.Antivirus
{
    using Transport.Antivirus.Interfaces;

    /// <summary>
    /// Provides functionality to process transport messages
    /// in case when normal processing isn't possible and
    /// focuses purely on supplying minimal set of these capabilities
    /// comparing to other message processors.
    /// </summary>
    public class EmergencyAntivirusTransportProcessor : EmergencyTransportProcessor, IAntivirusTransportProcessor
    {
        // intentionally left blank
    }
}
