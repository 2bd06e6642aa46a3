/*
 * Declares a factory that turns a mail item into stored message content.
 */
namespace Transport.Common
{
	public interface IStoredMessageContentFactory
	{
		InterceptorContext.IStoredMessageContent Create(IMailItem mailItem);
	}
}
