/*
 * Builds StoredMessageContent from a mail item, using an object store that each subclass supplies
 * and a logger fixed at construction.
 */
namespace Transport.Common
{
	using Enterprise.Common;
	using Enterprise.Common.Logging;
	using Enterprise.ObjectStore;
	using Transport.Common;

	public abstract class StoredMessageContentFactory : IStoredMessageContentFactory
	{
		private readonly IComponentLogger _logger;
		/// <summary>
		/// Called anew on each Create call and must not return null.
		/// </summary>
		protected abstract IObjectStore GetObjectStore();

		protected StoredMessageContentFactory(IComponentLogger logger)
		{
			AdvancedGuard.CheckValuesNotNull(new { logger });
			_logger = logger;
		}

		public InterceptorContext.IStoredMessageContent Create(IMailItem mailItem)
		{
			AdvancedGuard.CheckValuesNotNull(new { mailItem });
			// A null store raises ContractViolationException instead of reaching
			// StoredMessageContent.
			var objectStore = Guard.GetNotNull(GetObjectStore(), () => new ContractViolationException("GetObjectStore() return null"));
			return new StoredMessageContent(mailItem, objectStore, _logger);
		}
	}
}
