using System;
using System.Collections.Generic;
using Enterprise.Common;
using Enterprise.Common.Logging;
using Microsoft.Exchange.Data.Mime;

namespace Transport.Routing.Antivirus
{
    /// <summary>
    /// Provides access to the antivirus stamp.
    /// </summary>
    public class AntivirusStamp
    {
        /// <summary>
        /// Antivirus scanner versions are stored in custom mime headers.
        /// </summary>
        private const string AntivirusStampXHeader = "X-MS-Exchange-Organization-AVStamp-Mailbox";

        /// <summary>
        /// The name of the vendor who is "stamping" this message.
        /// </summary>
        private readonly string _vendorName;

        /// <summary>
        /// The message mime headers collection.
        /// </summary>
        private readonly HeaderList _headers;

        /// <summary>
        /// The logger.
        /// </summary>
        private readonly IComponentLogger _logger;

        /// <summary>
        /// Initializes an instance of the <see cref="AntivirusStamp"/> class.
        /// </summary>
        /// <param name="headers">Message's mime headers.</param>
        /// <param name="vendorName">The name of the vendor who is "stamping" this message.</param>
        /// <param name="logger">The logger.</param>
        internal AntivirusStamp(HeaderList headers, string vendorName, IComponentLogger logger)
        {
            _headers = headers;
            _vendorName = vendorName;
            _logger = logger;
        }

        /// <summary>
        /// Gets or sets the stamp value.
        /// </summary>
        /// <remarks>
        /// The stamp value is represented as a mime header which has the following format:
        /// X-MS-Exchange-Organization-AVStamp-Mailbox: vendorName;engine-version;0;0.
        /// The following setter removes all existing vendor-stamped mime headers before adding the new one.
        /// </remarks>
        internal uint StampValue
        {
            get
            {
                // Stamps from other vendors are filtered out here, so reading and rewriting never
                // touch them.
                foreach (var header in GetVendorAntivirusStampHeaders())
                {
                    try
                    {
                        // Only the first matching header is read; any later stamps from the same
                        // vendor are ignored here and are removed by the setter.
                        return Convert.ToUInt32(GetAntivirusStampHeaderValue(header, AntivirusStampHeaderValue.EngineVersion));
                    }
                    catch (FormatException)
                    {
                        // A non-numeric engine version reads as 0, the same as having no stamp, so
                        // a malformed header never throws to the caller.
                        return 0;
                    }
                    catch (OverflowException)
                    {
                        // A negative or too large engine version also reads as 0.
                        return 0;
                    }
                }

                return 0;
            }

            set
            {
                // Skipping an equal value keeps headers untouched and avoids warning log entries
                // when nothing changes.
                if (value == StampValue)
                {
                    return;
                }

                // Delete all headers of the name 'X-MS-Exchange-Organization-AVStamp-Mailbox'
                // because we need to stamp the vendor with a new version.
                foreach (var header in this.GetVendorAntivirusStampHeaders())
                {
                    // Logged as a warning so every stamp rewrite stays visible in the log.
                    _logger.Write(EventSeverity.Warning, string.Format("updating AV stamp: removing header {0} = '{1}'", header.Name, header.Value));
                    this._headers.RemoveChild(header);
                }

                // version will be zero when the engine was never enabled. let's not do anything
                if (value == 0)
                {
                    // A zero version removes the vendor's stamps without adding one, so a later
                    // read also returns 0.
                    return;
                }

                const string AntivirusStampHeaderFormat = "{0};{1};{2};{3}";
                // With vendor "V" and version 5 the header value becomes "V;5;0;0"; the last two
                // fields are always written as zero.
                var headerValue = string.Format(AntivirusStampHeaderFormat, _vendorName, value, 0u, "0");
                _logger.Write(EventSeverity.Warning, string.Format("adding AV stamp: adding header {0} = '{1}'", AntivirusStampXHeader, headerValue));
                this._headers.AppendChild(new TextHeader(AntivirusStampXHeader, headerValue));
            }
        }

        /// <summary>
        /// Finds antivirus stamp mime headers with the vendor name.
        /// </summary>
        /// <returns>A collection of the antivirus mime headers.</returns>
        private IEnumerable<Header> GetVendorAntivirusStampHeaders()
        {
            // find all the mime headers of the name 'X-MS-Exchange-Organization-AVStamp-Mailbox'
            // search result for header filtering by vendorName.
            return Array.FindAll(_headers.FindAll(AntivirusStampXHeader), header => string.Equals(GetAntivirusStampHeaderValue(header, AntivirusStampHeaderValue.VendorName), _vendorName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Get data from antivirus stamp mime header.
        /// </summary>
        /// <param name="header">The antivirus mime header.</param>
        /// <param name="valueIndex">Data index, see <see cref="AntivirusStampHeaderValue"/>.</param>
        /// <returns>Antivirus mime header value.</returns>
        private static string GetAntivirusStampHeaderValue(Header header, AntivirusStampHeaderValue valueIndex)
        {
            try
            {
                // The split is limited to 4 fields, so a fourth field keeps any further
                // semicolons. A value with no semicolon yields one field; asking for the version
                // then returns empty, which the getter's conversion turns into 0.
                return header.Value.Split(new[] { ';' }, 4)[(int)valueIndex];
            }
            catch (IndexOutOfRangeException)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Represents indexes of data in mime antivirus stamp header.
        /// </summary>
        private enum AntivirusStampHeaderValue
        {
            /// <summary>
            /// Index of vendor name in stamp header.
            /// </summary>
            VendorName,

            /// <summary>
            /// Index of engine version in stamp header.
            /// </summary>
            EngineVersion
        }
    }
}
