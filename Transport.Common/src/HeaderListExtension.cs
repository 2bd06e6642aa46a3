/*
 * Extension methods on a MIME HeaderList that read, append or overwrite a header by name. Each
 * action is logged at Verbose level through the supplied logger, and every message starts with the
 * calling method's name, taken by reflection. Lookups use FindFirst, so when a header appears more
 * than once, only the first match is read or changed.
 */
namespace Transport.Common
{
  using System.Reflection;
  using Enterprise.Common;
  using Enterprise.Common.Logging;
  using Microsoft.Exchange.Data.Mime;


  public static class HeaderListExtension
    {
        /// <summary>
        /// Returns the value of the first header named headerName, or null when there is no such
        /// header. The logger must be non-null or the guard throws before any lookup; the header
        /// list itself is not checked.
        /// </summary>
        public static string GetHeaderValue(this HeaderList headerList, string headerName, IComponentLogger logger)  
        {
            AdvancedGuard.CheckValuesNotNull(new { logger });
            const EventSeverity LOGLEVEL = EventSeverity.Verbose;
            string parentMethodName = MethodInfo.GetCurrentMethod().Name;
            var header = headerList.FindFirst(headerName);
            if (header == null)
            {
                logger.Write(LOGLEVEL, parentMethodName + ": didn't find header " + headerName);
                return null;
            }
            logger.Write(LOGLEVEL, string.Format(parentMethodName + ": read header value: {0} = '{1}'", headerName, header.Value));
            return header.Value;
        }

        /// <summary>
        /// Always appends a new text header, even when one with the same name already exists, so
        /// repeated calls leave duplicates.
        /// </summary>
        public static void AddTestHeader(this HeaderList headerList, string headerName, string headerValue, IComponentLogger logger)  
        {
            AdvancedGuard.CheckValuesNotNull(new { logger });
            const EventSeverity LOGLEVEL = EventSeverity.Verbose;
            string parentMethodName = MethodInfo.GetCurrentMethod().Name;
            logger.Write(LOGLEVEL, string.Format(parentMethodName + ": adding header {0} = '{1}'", headerName, headerValue));
            headerList.AppendChild(new TextHeader(headerName, headerValue));
        }

    /// <summary>
    /// Overwrites the first header with this name and leaves any later duplicates unchanged, or
    /// appends a new text header when none is found.
    /// </summary>
    public static void SetHeaderValue(this HeaderList headerList, string headerName, string newHeaderValue, IComponentLogger logger)  
    {
        AdvancedGuard.CheckValuesNotNull(new { logger });
        const EventSeverity LOGLEVEL = EventSeverity.Verbose;
        string parentMethodName = MethodInfo.GetCurrentMethod().Name;

        var header = headerList.FindFirst(headerName);
        if (header != null)
        {
            logger.Write(LOGLEVEL, string.Format(parentMethodName + ": updating header {0} content: '{1}' -> '{2}'", headerName,
                                                   header.Value, newHeaderValue));
            header.Value = newHeaderValue;
        }
        else
        {
            logger.Write(LOGLEVEL, string.Format(parentMethodName + ": adding new header: {0} = '{1}'", headerName,
                                                   newHeaderValue));
            headerList.AppendChild(new TextHeader(headerName, newHeaderValue));
        }
    }
  }
}
