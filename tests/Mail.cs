/*
 * Builds transport mail items from ASCII MIME text for the tests and reads their headers and full
 * text back. DisposableStore keeps the newest instance made on each thread and records whether
 * Dispose was called on it.
 */
namespace Tests
{
    using System.IO;
    using System.Text;
    using Enterprise.Common.Logging;
    using Enterprise.ObjectStore;
    using Microsoft.Exchange.Data.Mime;
    using Microsoft.Exchange.Data.Transport;

    /// <summary>
    /// Builds the mail items the tests raise, and reads them back.
    /// </summary>
    internal static class Mail
    {
        public static readonly IComponentLogger Logger = new FileComponentLogger { FileName = "Tests.log" };

        public static MailItem Create(string mime, string from = "alice@example.org", params string[] to)
        {
            // With no recipients given, one default recipient is used. ASCII encoding turns any
            // non-ASCII character in the MIME text into '?'.
            return new MailItem(from, to.Length == 0 ? new[] { "bob@example.com" } : to, Encoding.ASCII.GetBytes(mime));
        }

        public static HeaderList Headers(MailItem mailItem)
        {
            return mailItem.Message.MimeDocument.RootPart.Headers;
        }

        public static string Text(MailItem mailItem)
        {
            // The read stream serializes the message as it is now, so the text includes content
            // written through a write stream that was already disposed.
            using (var reader = new StreamReader(mailItem.GetMimeReadStream()))
            {
                return reader.ReadToEnd();
            }
        }
    }

    /// <summary>
    /// An object store of the test container that tells whether the container disposed it.
    /// </summary>
    public sealed class DisposableStore : MemoryObjectStore, System.IDisposable
    {
        /// <summary>
        /// Being thread-static, each thread sees only the store it made last.
        /// </summary>
        [System.ThreadStatic]
        public static DisposableStore LastMade;

        public DisposableStore()
        {
            LastMade = this;
        }

        public bool Disposed { get; private set; }

        public void Dispose()
        {
            Disposed = true;
        }
    }
}
