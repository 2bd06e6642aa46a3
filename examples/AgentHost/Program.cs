/*
 * Runs one .eml file through the antispam or the antivirus agent from the command line, standing
 * in for the Exchange host. Main checks the arguments and builds a server from the recipients'
 * domains and a mail item from the file's bytes. It then raises the chosen agent's event and
 * prints the outcome and the message's MIME as it stands after the agent ran. Each branch closes
 * its factory last.
 */
namespace AgentHost
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Net;
    using Microsoft.Exchange.Data.Transport;
    using Microsoft.Exchange.Data.Transport.Smtp;

    /// <summary>
    /// Does Exchange's part for one message: creates the agent through its factory, raises its
    /// event, prints what the host would see and the message's MIME, then closes the factory.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // At least four arguments are needed (mode, file, sender and one recipient), and the
            // mode must be one of the two names; otherwise the exit code is 2.
            if (args.Length < 4 || (args[0] != "antispam" && args[0] != "antivirus"))
            {
                Console.Error.WriteLine("usage: AgentHost antispam|antivirus MESSAGE.eml SENDER RECIPIENT...");
                return 2;
            }

            var recipients = args.Skip(3).ToArray();
            var server = new SmtpServer(Dns.GetHostName(), recipients.Select(recipient => new RoutingAddress(recipient).DomainPart).Where(domain => domain != null).Distinct().ToArray());
            var mailItem = new MailItem(args[2], recipients, File.ReadAllBytes(args[1]));
            if (args[0] == "antispam")
            {
                var factory = new Transport.Smtp.Antispam.FilterFactory();
                var session = new SmtpSession { HelloDomain = "localhost", LastExternalIPAddress = IPAddress.Loopback };
                // Response stays null unless an agent called RejectMessage during the event, so
                // null prints "accepted".
                var response = factory.CreateAgent(server).RaiseEndOfData(session, mailItem).Response;
                Console.WriteLine(response == null ? "accepted" : response.ToString());
                Print(mailItem);
                factory.Close();
            }
            else
            {
                var factory = new Transport.Routing.Antivirus.FilterFactory();
                // Deleted is true only if an agent called Delete on the event source while the
                // event ran.
                Console.WriteLine(factory.CreateAgent(server).RaiseSubmittedMessage(mailItem).Deleted ? "deleted" : "submitted");
                Print(mailItem);
                factory.Close();
            }

            return 0;
        }

        private static void Print(MailItem mailItem)
        {
            // The MIME is read after the event, so header changes made by the agent show in the
            // output.
            using (var mime = new StreamReader(mailItem.GetMimeReadStream()))
            {
                Console.WriteLine(mime.ReadToEnd());
            }
        }
    }
}
