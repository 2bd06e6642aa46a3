/*
 * Unit tests for the message wrappers, header helpers and direction logic, each built straight
 * over a stub MailItem from Mail.Create rather than through an agent. They cover the emergency
 * antivirus processor's result, writing stored content back, inbound and outbound classification,
 * first-header reads and writes, the envelope-derived properties of the SMTP, antispam and
 * antivirus messages, and the per-vendor antivirus stamp. After each change the state is read back
 * from the stub message with Mail.Headers or Mail.Text.
 */
namespace Tests
{
    using System;
    using System.Linq;
    using BusinessRules.Scanning.Transport;
    using Enterprise.Common.XmlSerialization;
    using Enterprise.ObjectStore;
    using InterceptorContext;
    using Microsoft.Exchange.Data.Transport;
    using Microsoft.Exchange.Data.Transport.Smtp;
    using Transport.Common;
    using Transport.Routing.Antivirus;
    using Transport.Smtp.Antispam;
    using Xunit;

    public class MessageTests
    {
        /// <summary>
        /// May occur several times, one "vendor;number;..." entry per vendor.
        /// </summary>
        private const string StampHeader = "X-MS-Exchange-Organization-AVStamp-Mailbox";

        [Fact]
        public void EmergencyProcessingChangesOnlyTheStatusHeader()
        {
            // One provider serializes both the message properties and the processor's modified
            // properties, so the Headers change comes back as XML.
            var provider = new XmlSerializerProvider();
            var message = new AntivirusTransportMessage(Mail.Create("Subject: Hello\r\nDate: Sun, 13 Dec 2026 10:00:00 +0000\r\n\r\n"), "mx", "TransportAntivirus", Mail.Logger);
            IMessageProcessor processor = new EmergencyAntivirusTransportProcessor
            {
                XmlSerializerProvider = provider,
                InterceptorStatusHeaderFactory = new InterceptorStatusHeaderFactory { HeaderName = "X-Interceptor-Status" }
            };

            var result = processor.Process(new MessageContext { Properties = new MessageProperties(message, provider) });

            // Emergency processing reports failure yet still passes the message; it does not
            // rewrite the content, and its only change is the Headers property.
            Assert.True(result.Failed);
            Assert.False(result.UpdateContent);
            Assert.Equal(MessageAction.Pass, result.ResultCore.Action);
            Assert.Equal(new[] { "Headers" }, result.ResultCore.ModifiedProperties.Keys);
            Assert.Contains("<Value>InternalProcessingEmergency</Value>", result.ResultCore.ModifiedProperties["Headers"]);
        }

        [Fact]
        public void StoredContentUpdateWritesTheStoredCopyBack()
        {
            var mailItem = Mail.Create("Subject: Hello\r\n\r\nbody\r\n");
            // The stored copy is taken before the subject change below, so Update restores the
            // original text once the block ends.
            using (var content = new StoredMessageContent(new MailItemAdapter(mailItem), new MemoryObjectStore(), Mail.Logger))
            {
                mailItem.Message.Subject = "Changed";
                content.Update();
                // Update leaves the content with a non-empty Id.
                Assert.NotEqual(Guid.Empty, content.Id);
            }

            Assert.Equal("Subject: Hello\r\n\r\nbody\r\n", Mail.Text(mailItem));
        }

        /// <summary>
        /// Rows: pickup Received with Anonymous is not inbound; a Received header from the external
        /// IP is inbound even with no internal domains, with lower-case "anonymous", or with an
        /// empty AuthAs; Internal or empty AuthAs without such a header is not inbound.
        /// </summary>
        [Theory]
        [InlineData("Anonymous", "Received: from pickup by mx", "example.com", false)]
        [InlineData("Anonymous", "Received: from mail.example.org ([192.0.2.10]) by mx", "", true)]
        [InlineData("anonymous", "Received: from mail.example.org ([192.0.2.10]) by mx", "example.com", true)]
        [InlineData("Anonymous", "Received: from example.com by mx", "example.com", false)]
        [InlineData("Internal", "Subject: x", "", false)]
        [InlineData("", "Subject: x", "example.org", false)]
        [InlineData("", "Received: from mail.example.org ([192.0.2.10]) by mx", "example.com", true)]
        public void MailIsInboundByTheAuthAsHeaderReceivedHeadersAndSender(string authAs, string header, string internalDomains, bool inbound)
        {
            // The AuthAs header is written even when its value is empty.
            var mailItem = Mail.Create("X-MS-Exchange-Organization-AuthAs: " + authAs + "\r\n" + header + "\r\n\r\n");
            var direction = new MailItemDirection(mailItem.FromAddress, mailItem.Recipients.Select(r => r.Address), Mail.Headers(mailItem))
            {
                InternalDomains = internalDomains.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).ToList(),
                ExternalIpAddresses = new[] { "192.0.2.10" }
            };

            Assert.Equal(inbound, direction.IsMailInbound);
        }

        [Theory]
        [InlineData("example.com", true)]
        [InlineData("example.com;example.net", false)]
        public void MailIsOutboundWhenAnyRecipientDomainIsNotInternal(string internalDomains, bool outbound)
        {
            // Recipients are at example.com and example.net: with only example.com internal, carol
            // makes the mail outbound; with both internal it is not.
            var mailItem = Mail.Create("Subject: x\r\n\r\n", "alice@example.org", "bob@example.com", "carol@example.net");
            var direction = new MailItemDirection(mailItem.FromAddress, mailItem.Recipients.Select(r => r.Address), Mail.Headers(mailItem))
            {
                InternalDomains = internalDomains.Split(';').ToList()
            };

            Assert.Equal(outbound, direction.IsMailOutbound);
        }

        [Fact]
        public void HeaderHelpersReadAndWriteTheFirstHeaderOnly()
        {
            // Two X-Test headers, "one" first and "two" second.
            var headers = Mail.Headers(Mail.Create("X-Test: one\r\nX-Test: two\r\n\r\n"));

            Assert.Null(headers.GetHeaderValue("X-None", Mail.Logger));
            // The lookup ignores case and returns the first header's value.
            Assert.Equal("one", headers.GetHeaderValue("x-test", Mail.Logger));
            headers.SetHeaderValue("X-Test", "three", Mail.Logger);
            headers.SetHeaderValue("X-New", "four", Mail.Logger);
            // SetHeaderValue replaced the first X-Test and appended X-New because none existed;
            // AddTestHeader then appends a second X-New.
            headers.AddTestHeader("X-New", "five", Mail.Logger);
            Assert.Equal(new[] { "three", "two" }, headers.FindAll("X-Test").Select(h => h.Value));
            Assert.Equal(new[] { "four", "five" }, headers.FindAll("X-New").Select(h => h.Value));
            // A null logger is refused even when the header exists.
            Assert.Throws<ArgumentNullException>(() => headers.GetHeaderValue("X-Test", null));
        }

        [Fact]
        public void TransportMessageReadsTheEnvelopeAndAppendsHeaders()
        {
            // "not-an-address" has no '@', so RoutingAddress.IsValid is false and From reads
            // empty.
            var mailItem = Mail.Create("Subject: Hello\r\nMessage-ID: <m1@example.org>\r\n\r\nbody", "not-an-address", "bob@example.com", "carol@example.net");
            var message = new SmtpTransportMessage(new SmtpSession { HelloDomain = "client.example.org" }, mailItem, "mx");

            // The To setter has no effect; To is rebuilt from the envelope recipients joined with
            // ';'.
            message.To = "ignored";
            Assert.Equal(string.Empty, message.From);
            Assert.Equal("bob@example.com;carol@example.net", message.To);
            Assert.Equal("bob@example.com;carol@example.net", message.AllRecipientEmailAddresses);
            Assert.Equal("<m1@example.org>", message.MessageId);
            // The session has no client IP, so SessionClientAddress is empty.
            Assert.Equal(("client.example.org", string.Empty), (message.SessionHelloDomain, message.SessionClientAddress));
            // Assigning Headers appends them to the mail item, while the getter then yields none.
            message.Headers = new[] { new MessageHeader { Name = "X-A", Value = "1" } };
            Assert.Empty(message.Headers);
            Assert.Equal("1", Mail.Headers(mailItem).FindFirst("X-A").Value);
            // Size equals the length of the full MIME text.
            Assert.Equal(Mail.Text(mailItem).Length, message.Size);
        }

        [Fact]
        public void AntispamMessageReadsTheSessionAndWritesTheScl()
        {
            var mailItem = Mail.Create("Subject: Hello\r\n\r\n");
            var server = new SmtpServer("mx", "example.com", "example.net");
            // AntispamBypass surfaces as IsTrustedConnector, and accepted domains are joined with
            // ';' in server order.
            var message = new AntispamMessage(new SmtpSession { HelloDomain = "client", AntispamBypass = true }, mailItem, new SmtpServerAdapter(server), Mail.Logger);

            Assert.Equal((string.Empty, true, "example.com;example.net"), (message.SessionClientAddress, message.IsTrustedConnector, message.AcceptedDomains));
            // The hello domain is read-only on this message type.
            Assert.Throws<NotSupportedException>(() => message.SessionHelloDomain = "other");
            Assert.Null(message.Scl);
            message.Scl = "5";
            // Two writes leave one SCL header holding the last value.
            message.Scl = "7";
            Assert.Equal("7", message.Scl);
            Assert.Single(Mail.Headers(mailItem).FindAll("X-MS-Exchange-Organization-SCL"));
        }

        [Fact]
        public void AntivirusStampIsReadAndRewrittenForItsVendorOnly()
        {
            // Another vendor's entry, this vendor's entry, and a lower-case two-field entry.
            var mailItem = Mail.Create(StampHeader + ": Other;9;0;0\r\n" + StampHeader + ": TransportAntivirus;5;0;0\r\n" + StampHeader + ": transportantivirus;6\r\n\r\n");
            var message = new AntivirusTransportMessage(mailItem, "mx", "TransportAntivirus", Mail.Logger);

            // This vendor's "TransportAntivirus;5;0;0" entry gives 5.
            Assert.Equal(5u, message.AntivirusStamp);
            message.AntivirusStamp = 7;
            // Writing 7 leaves one "TransportAntivirus;7;0;0" entry, drops the lower-case one too,
            // and keeps the Other entry.
            Assert.Equal(new[] { "Other;9;0;0", "TransportAntivirus;7;0;0" }, Mail.Headers(mailItem).FindAll(StampHeader).Select(h => h.Value));
            message.AntivirusStamp = 0;
            // Writing 0 removes this vendor's entry altogether.
            Assert.Equal(new[] { "Other;9;0;0" }, Mail.Headers(mailItem).FindAll(StampHeader).Select(h => h.Value));
            Mail.Headers(mailItem).FindFirst(StampHeader).Value = "TransportAntivirus;beta";
            // A non-numeric second field reads as 0.
            Assert.Equal(0u, message.AntivirusStamp);
        }
    }
}
