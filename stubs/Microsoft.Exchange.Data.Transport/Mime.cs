// Stand-in for Exchange's transport agent API (MIME headers): only the members this project calls.
namespace Microsoft.Exchange.Data.Mime
{
    using System;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    /// <summary>
    /// A node of a MIME document.
    /// </summary>
    public abstract class MimeNode
    {
    }

    /// <summary>
    /// One header line.
    /// </summary>
    public class Header : MimeNode
    {
        protected Header(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; set; }
    }

    /// <summary>
    /// A header with plain text value.
    /// </summary>
    public class TextHeader : Header
    {
        public TextHeader(string name, string value) : base(name, value)
        {
        }
    }

    /// <summary>
    /// A Received header, with the sending host and its TCP info read from the value.
    /// </summary>
    public class ReceivedHeader : Header
    {
        private static readonly Regex FromPattern = new Regex(@"\bfrom\s+(\S+)(?:\s+(\([^)]*\)|\[[^\]]*\]))?", RegexOptions.IgnoreCase);

        public ReceivedHeader(string value) : base("Received", value)
        {
        }

        public string From
        {
            get
            {
                var match = FromPattern.Match(Value ?? string.Empty);
                return match.Success ? match.Groups[1].Value : null;
            }
        }

        public string FromTcpInfo
        {
            get
            {
                var match = FromPattern.Match(Value ?? string.Empty);
                return match.Groups[2].Success ? match.Groups[2].Value : null;
            }
        }
    }

    /// <summary>
    /// Well known header ids.
    /// </summary>
    public enum HeaderId
    {
        Received
    }

    /// <summary>
    /// The ordered headers of a MIME part.
    /// </summary>
    public class HeaderList
    {
        internal readonly List<Header> Items = new List<Header>();

        public Header FindFirst(string name)
        {
            return Items.Find(header => string.Equals(header.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        public Header[] FindAll(string name)
        {
            return Items.FindAll(header => string.Equals(header.Name, name, StringComparison.OrdinalIgnoreCase)).ToArray();
        }

        public Header[] FindAll(HeaderId headerId)
        {
            return FindAll(headerId.ToString());
        }

        public MimeNode AppendChild(MimeNode node)
        {
            Items.Add((Header)node);
            return node;
        }

        public MimeNode RemoveChild(MimeNode node)
        {
            Items.Remove((Header)node);
            return node;
        }
    }

    /// <summary>
    /// A part of a MIME document.
    /// </summary>
    public class MimePart : MimeNode
    {
        public HeaderList Headers { get; } = new HeaderList();
    }

    /// <summary>
    /// A MIME document.
    /// </summary>
    public class MimeDocument
    {
        public MimePart RootPart { get; internal set; } = new MimePart();
    }
}
