// Stand-in for Exchange's transport agent API (email message): only the members this project calls.
namespace Microsoft.Exchange.Data.Transport.Email
{
    using System;
    using System.Globalization;
    using System.Text;
    using System.Text.RegularExpressions;
    using Microsoft.Exchange.Data.Mime;

    /// <summary>
    /// A message made from its MIME bytes: the unfolded header block and the body kept as it is.
    /// </summary>
    public class EmailMessage
    {
        private string _body;

        public EmailMessage(byte[] mime)
        {
            Load(mime);
        }

        public MimeDocument MimeDocument { get; } = new MimeDocument();

        public string Subject
        {
            // This stub gives the raw header text, so RFC 2047 encoded words stay encoded, unlike
            // Exchange's EmailMessage, whose Subject gives the decoded text.
            get { return MimeDocument.RootPart.Headers.FindFirst("Subject")?.Value; }
            set
            {
                var header = MimeDocument.RootPart.Headers.FindFirst("Subject");
                if (header == null)
                {
                    MimeDocument.RootPart.Headers.AppendChild(new TextHeader("Subject", value));
                }
                else
                {
                    header.Value = value;
                }
            }
        }

        public DateTime Date
        {
            get
            {
                DateTime date;
                var value = MimeDocument.RootPart.Headers.FindFirst("Date")?.Value;
                return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal, out date) ? date : DateTime.MinValue;
            }
        }

        public string MessageId
        {
            get { return MimeDocument.RootPart.Headers.FindFirst("Message-ID")?.Value; }
        }

        /// <summary>
        /// This stub only splits the text at the first blank line and keeps the body as one opaque
        /// string, unlike Exchange, whose MIME parser builds a tree of body parts.
        /// </summary>
        internal void Load(byte[] mime)
        {
            var text = Encoding.Latin1.GetString(mime);
            var blankLine = Regex.Match(text, "\r?\n\r?\n");
            var headerBlock = blankLine.Success ? text.Substring(0, blankLine.Index) : text;
            _body = blankLine.Success ? text.Substring(blankLine.Index + blankLine.Length) : string.Empty;
            var headers = new MimePart();
            foreach (var line in Regex.Replace(headerBlock, "\r?\n[ \t]+", " ").Split('\n'))
            {
                var colon = line.IndexOf(':');
                if (colon > 0)
                {
                    var name = line.Substring(0, colon).Trim();
                    var value = line.Substring(colon + 1).Trim();
                    headers.Headers.AppendChild(name.Equals("Received", StringComparison.OrdinalIgnoreCase) ? new ReceivedHeader(value) : new TextHeader(name, value));
                }
            }

            MimeDocument.RootPart = headers;
        }

        internal byte[] ToBytes()
        {
            var text = new StringBuilder();
            foreach (var header in MimeDocument.RootPart.Headers.Items)
            {
                text.Append(header.Name).Append(": ").Append(header.Value).Append("\r\n");
            }

            return Encoding.Latin1.GetBytes(text.Append("\r\n").Append(_body).ToString());
        }
    }

    /// <summary>
    /// A message body.
    /// </summary>
    public class Body
    {
    }

    /// <summary>
    /// Formats of a message body.
    /// </summary>
    public enum BodyFormat
    {
        Text,
        Html,
        Rtf
    }

    /// <summary>
    /// Kinds of attachments.
    /// </summary>
    public enum AttachmentType
    {
    }
}
