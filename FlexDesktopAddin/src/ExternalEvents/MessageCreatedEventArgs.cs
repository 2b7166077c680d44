/*
 * Carries the tenant, asset and model identifiers for a created message, together with its
 * conversation definition, which can only be set from within this assembly.
 */
using System;
using Flex.Desktop.Addin.Services;

namespace Flex.Desktop.Addin.ExternalEvents
{
    public class MessageCreatedEventArgs : EventArgs
    {
        public Guid TenantId { get; set; }
        public int AssetId { get; set; }
        public int ModelId { get; set; }
        public string TenantName { get; set; }
        public string TenantIdentifier { get; set; }
        public ConversationDefinition ConversationDefinition { get; internal set; }
    }
}
