/*
 * Runs both transport agents end to end against one shared stub server and SMTP session. Each test
 * builds an agent through a factory, raises a single transport event with a message from
 * Mail.Create, and checks the event source's response or deleted flag along with the resulting
 * message text or headers. Some tests use the parameterless factories of each agent project, and
 * others use InterceptorContext.FilterFactory, which looks filters up by id in the TestContainer
 * resource. Every factory is closed or disposed after use, and failures are checked through
 * exceptions and log file text.
 */
namespace Tests
{
    using System.IO;
    using System.Net;
    using Microsoft.Exchange.Data.Transport;
    using Microsoft.Exchange.Data.Transport.Routing;
    using Microsoft.Exchange.Data.Transport.Smtp;
    using Transport.Common;
    using Xunit;

    public class AgentTests
    {
        /// <summary>
        /// Resource reference in "name, assembly" form; the filter ids passed with it below are
        /// looked up inside it.
        /// </summary>
        private const string TestContainer = "Test.Factory.xml, Tests";

        /// <summary>
        /// Shared by every test; the stub accepts example.com as its only domain.
        /// </summary>
        private static readonly SmtpServer Server = new SmtpServer("mx.example.com", "example.com");

        /// <summary>
        /// Loopback client session used for the end-of-data events.
        /// </summary>
        private static readonly SmtpSession Session = new SmtpSession { HelloDomain = "localhost", LastExternalIPAddress = IPAddress.Loopback };

        [Fact]
        public void AntispamAgentPassesMessageWithStatusHeader()
        {
            var factory = new Transport.Smtp.Antispam.FilterFactory();
            var mailItem = Mail.Create("Subject: Hello\r\n\r\nbody\r\n");
            // The event is raised before Close, while the factory is still open.
            var source = factory.CreateAgent(Server).RaiseEndOfData(Session, mailItem);
            factory.Close();

            Assert.Null(source.Response);
            // The status header lands after the existing Subject line and before the blank line,
            // and the body is left unchanged.
            Assert.Equal("Subject: Hello\r\nX-Interceptor-Status: InternalProcessingEmergency\r\n\r\nbody\r\n", Mail.Text(mailItem));
        }

        [Fact]
        public void AntivirusAgentPassesMessageWithStatusHeader()
        {
            var factory = new Transport.Routing.Antivirus.FilterFactory();
            var mailItem = Mail.Create("Subject: Hello\r\n\r\nbody\r\n");
            var source = factory.CreateAgent(Server).RaiseSubmittedMessage(mailItem);
            factory.Close();

            // Not deleted means the message passes on.
            Assert.False(source.Deleted);
            Assert.Equal("InternalProcessingEmergency", Mail.Headers(mailItem).FindFirst("X-Interceptor-Status").Value);
        }

        [Theory]
        [InlineData("blockFilter", "500 Message rejected")]
        [InlineData("deleteFilter", "250 OK")]
        public void AntispamAgentRejectsAsTheFallbackActionSays(string filterId, string response)
        {
            // The using block disposes the container factory even when the assertion fails.
            using (var factory = new InterceptorContext.FilterFactory(filterId, TestContainer))
            {
                var agent = factory.CreateFilter<SmtpReceiveAgent>(new SmtpServerAdapter(Server));
                // blockFilter answers with an SMTP rejection, while deleteFilter answers "250 OK"
                // and so accepts the message at the SMTP level.
                Assert.Equal(response, agent.RaiseEndOfData(Session, Mail.Create("Subject: Spam\r\n\r\n")).Response.ToString());
            }
        }

        [Fact]
        public void AntivirusAgentDeletesAsTheFallbackActionSays()
        {
            var factory = new InterceptorContext.FilterFactory("antivirusFilter", TestContainer);
            var agent = factory.CreateFilter<RoutingAgent>(new SmtpServerAdapter(Server));

            Assert.True(agent.RaiseSubmittedMessage(Mail.Create("Subject: Virus\r\n\r\n")).Deleted);
            // Read before Dispose so the check is on the store this filter made, not one made
            // later.
            var store = DisposableStore.LastMade;
            factory.Dispose();
            Assert.True(store.Disposed);
        }

        [Fact]
        public void ContainerRefusesAMissingResourceOrObject()
        {
            // A resource that does not exist fails at construction, whereas an existing resource
            // with an unknown filter id fails only when CreateFilter is called.
            Assert.Throws<Enterprise.Common.ContractViolationException>(() => new InterceptorContext.FilterFactory("filter", "Missing.Factory.xml, Tests"));
            using (var factory = new InterceptorContext.FilterFactory("missingFilter", TestContainer))
            {
                Assert.Throws<Enterprise.Common.ContractViolationException>(() => factory.CreateFilter<RoutingAgent>(new SmtpServerAdapter(Server)));
            }
        }

        [Fact]
        public void FailureWhileHandlingIsLoggedAndTheMessageGoesOn()
        {
            var factory = new Transport.Smtp.Antispam.FilterFactory();
            // A null session makes handling throw; the failure is expected to be logged with the
            // message subject while the message passes with no response.
            var source = factory.CreateAgent(Server).RaiseEndOfData(null, Mail.Create("Subject: No session\r\n\r\n"));
            factory.Close();
            Assert.Null(source.Response);
            Assert.Contains("Failed to process message 'No session': System.ArgumentNullException", File.ReadAllText("Transport.Antispam.log"));

            using (var container = new InterceptorContext.FilterFactory("noVendorFilter", TestContainer))
            {
                var agent = container.CreateFilter<RoutingAgent>(new SmtpServerAdapter(Server));
                Assert.False(agent.RaiseSubmittedMessage(Mail.Create("Subject: No vendor\r\n\r\n")).Deleted);
            }

            // The container-built agent logs to Tests.log, while the antispam factory logs to
            // Transport.Antispam.log.
            Assert.Contains("Failed to process message 'No vendor': System.ArgumentNullException", File.ReadAllText("Tests.log"));
        }
    }
}
