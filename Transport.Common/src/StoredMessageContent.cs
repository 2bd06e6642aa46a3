/*
 * Copies a mail item's MIME content into a new object-store object when constructed, so later
 * processing works on the stored copy. Update writes the stored copy back to the mail item. The
 * first 10,240 characters of the original and the updated MIME are logged at Verbose level.
 * Dispose releases the store object, and access to it is wrapped in the concurrence guard's scope.
 */
namespace Transport.Common
{
  using System;
  using System.IO;
  using Enterprise.Common;
  using Enterprise.Common.Interop;
  using Enterprise.ObjectStore;
  using Enterprise.Common.Logging;
  using Enterprise.Common.Threading;
  using global::InterceptorContext;

  public sealed class StoredMessageContent : IStoredMessageContent
  {    
    private const string UpdatedMimeDescriptionInfo = "UPDATED MIME";
    private const string OriginalMimeDescriptionInfo = "ORIGINAL MIME";

    private const int CharactersCountToLog = 10 * 1024;

    private readonly IComponentLogger _logger;
    private readonly IMailItem _mailItem;

    private readonly IStoreObject _storeObject;
    private readonly ConcurrenceGuard _concurrenceGuard = new ConcurrenceGuard();

    public StoredMessageContent(IMailItem mailItem, IObjectStore objectStore, IComponentLogger logger)
    {
      AdvancedGuard.CheckValuesNotNull(new {mailItem, objectStore, logger});

      _logger = logger;
      _mailItem = mailItem;
      // The store object is created and filled in the constructor; a failed copy leaves no
      // instance to dispose, so the store object is disposed here.
      _storeObject = Guard.GetNotNull(objectStore.CreateObject(), () => new ContractViolationException("CreateObject() return null"));

      try
      {
        CopyMailItemToStoreObject(_mailItem, _storeObject);
      }
      catch
      {
        _storeObject.Dispose();
        throw;
      }
    }

    #region Public methods

    public void Dispose()
    {
      using (_concurrenceGuard.Guard())
      {
        _storeObject.Dispose();
      }
    }

    public void Update()
    {
      using (_concurrenceGuard.Guard())
      {
        IStream storeContent = Content;
        // The content is rewound before each copy because the previous read leaves the position at
        // the end. The first copy replaces the mail item's MIME; the second feeds the log.
        storeContent.Seek(0, SeekOrigin.Begin);

        using (Stream backendStream = _mailItem.GetWriteStream())
        {
          storeContent.CarryAll(backendStream);
        }

        storeContent.Seek(0, SeekOrigin.Begin);
        using (var memoryStream = new MemoryStream())
        {
          storeContent.CarryAll(memoryStream);
          memoryStream.Position = 0;

          WriteToLog(UpdatedMimeDescriptionInfo, memoryStream);
        }
      }
    }

    public Guid Id { get { return Content.Id; } }
    #endregion

    #region Private methods

    private IStoreObject Content
    {
      get
      {
        using (_concurrenceGuard.Guard())
        {
          return _storeObject;          
        }
      }
    }

    /// <summary>
    /// Reads at most charactersCount characters, and fewer at the end of input: a 300-character
    /// message yields a 300-character string.
    /// </summary>
    private static string ReadUpTo(TextReader reader, int charactersCount)
    {
      char[] buffer = new char[charactersCount];
	    int charactersRead = reader.ReadBlock(buffer, 0, charactersCount);

      return new string(buffer, 0, charactersRead);
    }

    private void CopyMailItemToStoreObject(IMailItem mailItem, IStoreObject storeObject)
    {
      // Each GetReadStream call opens a separate stream. This one is consumed and disposed by the
      // log reader; the next one is copied into the store object and its result rewound.
      WriteToLog(OriginalMimeDescriptionInfo, mailItem.GetReadStream());

      using (Stream mimeStream = mailItem.GetReadStream())
      {        
        mimeStream.CarryAll(storeObject).Seek(0, SeekOrigin.Begin);
      }      
    }

    private void WriteToLog(string descriptionInfo, Stream stream)
    {
      // Disposing the reader also disposes the stream passed in, so callers must not reuse that
      // stream afterwards.
      using (var reader = new StreamReader(stream))
      {
        _logger.Write(EventSeverity.Verbose, string.Format("first {0} characters of {1}:{2}{3}", CharactersCountToLog, descriptionInfo, Environment.NewLine, ReadUpTo(reader, CharactersCountToLog)));
      }
    }
    #endregion
  }
}
