using Flex.Desktop.Addin.ViewModels;
using Serilog.Core;
using Serilog.Events;

namespace Flex.Desktop.Addin
{
    /// <summary>
    /// Adds the ids of the message being created to each log event.
    /// </summary>
    public class MessageEnricher : ILogEventEnricher
    {
        private readonly MessageViewModel messageData;

        public MessageEnricher(MessageViewModel messageData)
        {
            this.messageData = messageData;
        }

        public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
        {
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("TenantId", messageData.TenantId));
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("AssetId", messageData.AssetId));
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("ModelId", messageData.ModelId));
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("ConversationId", messageData.ConversationId));
            logEvent.AddPropertyIfAbsent(propertyFactory.CreateProperty("MessageId", messageData.MessageId));
        }
    }
}
