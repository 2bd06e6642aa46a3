namespace InterceptorContext
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Enterprise.Common;
    using Enterprise.Common.Logging;
    using Enterprise.Common.XmlSerialization;

    /// <summary>
    /// A message handed to a handler.
    /// </summary>
    public interface IMessage
    {
    }

    /// <summary>
    /// Where a message came from; blocks or deletes it.
    /// </summary>
    public interface IMessageSource
    {
        void Block();

        void Delete();
    }

    /// <summary>
    /// A stored copy of a message's content.
    /// </summary>
    public interface IStoredMessageContent : IDisposable
    {
        void Update();

        Guid Id { get; }
    }

    /// <summary>
    /// Handles one message.
    /// </summary>
    public interface IMessageHandler
    {
        void HandleMessage(IMessage message, IMessageSource source, IStoredMessageContent content);
    }

    /// <summary>
    /// Builds filters.
    /// </summary>
    public interface IFilterFactory : IDisposable
    {
        T CreateFilter<T>(params object[] arguments);
    }

    /// <summary>
    /// Status of the interceptor.
    /// </summary>
    public enum InterceptorStatus
    {
        InternalProcessingEmergency
    }

    /// <summary>
    /// What is done with a message.
    /// </summary>
    public enum MessageAction
    {
        Pass,
        Block,
        Delete
    }

    /// <summary>
    /// Property name to the XML text of its value.
    /// </summary>
    public class MessageProperties : Dictionary<string, string>
    {
        public MessageProperties()
        {
        }

        public MessageProperties(object source, IXmlSerializerProvider xmlSerializerProvider)
        {
            foreach (var property in source.GetType().GetProperties().Where(property => property.CanRead && property.GetIndexParameters().Length == 0))
            {
                using (var writer = new StringWriter())
                {
                    xmlSerializerProvider.GetSerializer(property.PropertyType).Serialize(writer, property.GetValue(source));
                    this[property.Name] = writer.ToString();
                }
            }
        }

        /// <summary>
        /// Sets each property that the target has with a public setter.
        /// </summary>
        public void ApplyTo(object target, IXmlSerializerProvider xmlSerializerProvider)
        {
            foreach (var pair in this)
            {
                var property = target.GetType().GetProperty(pair.Key);
                if (property != null && property.GetSetMethod() != null)
                {
                    using (var reader = new StringReader(pair.Value))
                    {
                        property.SetValue(target, xmlSerializerProvider.GetSerializer(property.PropertyType).Deserialize(reader));
                    }
                }
            }
        }

        /// <summary>
        /// Gives the properties of the source whose XML differs from these.
        /// </summary>
        public MessageProperties ExtractChangedProperties(object source, IXmlSerializerProvider xmlSerializerProvider)
        {
            var changed = new MessageProperties();
            foreach (var pair in new MessageProperties(source, xmlSerializerProvider))
            {
                string value;
                if (!TryGetValue(pair.Key, out value) || value != pair.Value)
                {
                    changed[pair.Key] = pair.Value;
                }
            }

            return changed;
        }
    }

    /// <summary>
    /// What a processor is given.
    /// </summary>
    public class MessageContext
    {
        public MessageProperties Properties { get; set; }
    }

    /// <summary>
    /// The action and the changed properties of a processing.
    /// </summary>
    public class ProcessResultCore
    {
        public MessageAction Action { get; set; }

        public MessageProperties ModifiedProperties { get; set; }
    }

    /// <summary>
    /// What a processor gives back.
    /// </summary>
    public class ProcessResult
    {
        public bool UpdateContent { get; set; }

        public bool Failed { get; set; }

        public ProcessResultCore ResultCore { get; set; }
    }

    /// <summary>
    /// Processes a message.
    /// </summary>
    public interface IMessageProcessor
    {
        ProcessResult Process(MessageContext context);
    }

    /// <summary>
    /// Base of the processors used when normal processing isn't possible.
    /// </summary>
    public class EmergencyMessageProcessor
    {
        public ProcessResultCore FallbackResult { get; set; } = new ProcessResultCore { Action = MessageAction.Pass };
    }

    /// <summary>
    /// The texts the message handler logs.
    /// </summary>
    public sealed class MessageHandlerLoggerEvents
    {
        public const string ProcessingFailed = "Processing of message content {0} failed; its result is applied: {1}";
    }

    /// <summary>
    /// Runs the processor on a message and carries out its result.
    /// </summary>
    public class MessageHandler : IMessageHandler
    {
        public IMessageProcessor Processor { get; set; }

        public IXmlSerializerProvider XmlSerializerProvider { get; set; }

        public IComponentLogger Logger { get; set; }

        public void HandleMessage(IMessage message, IMessageSource source, IStoredMessageContent content)
        {
            AdvancedGuard.CheckValuesNotNull(new { message, source, content });
            var context = new MessageContext { Properties = new MessageProperties(message, XmlSerializerProvider) };
            var result = Processor.Process(context);
            if (result.Failed)
            {
                Logger.Write(EventSeverity.Warning, string.Format(MessageHandlerLoggerEvents.ProcessingFailed, content.Id, result.ResultCore.Action));
            }

            if (result.ResultCore.ModifiedProperties != null)
            {
                result.ResultCore.ModifiedProperties.ApplyTo(message, XmlSerializerProvider);
            }

            if (result.UpdateContent)
            {
                content.Update();
            }

            if (result.ResultCore.Action == MessageAction.Block)
            {
                source.Block();
            }
            else if (result.ResultCore.Action == MessageAction.Delete)
            {
                source.Delete();
            }
        }
    }
}
