/*
 * Represents a mail item as separate read and write streams.
 */
namespace Transport.Common
{
	public interface IMailItem
	{
		System.IO.Stream GetReadStream();
		System.IO.Stream GetWriteStream();
	}
}
