/*
 * Holds the create requests for a conversation and its first message, posts them in that order to
 * the comms API, and keeps the server's replies for IsValid to check.
 */
using Flex.Desktop.Addin.ViewModels;
using Flex.Desktop.Common;
using System;
using System.Threading.Tasks;
using Xbim.Flex.Comms.Client;

namespace Flex.Desktop.Addin.Services
{
    public class ConversationDefinition
    {
        public ConversationCreate ConversationCreate { get; set; }
        public MessageCreate MessageCreate { get; set; }

        public Conversation Conversation { get; set; }
        public Message Message { get; set; }

        public bool IsValid
        {
            get
            {
                return Message != null &&
                    Message.Id != null &&
                    Conversation != null &&
                    Conversation.Id != null;
            }
        }

        /// <summary>
        /// ConversationCreate and MessageCreate must be set first. The message is posted to the id
        /// of the conversation just created. Any failure is rethrown, wrapped with a
        /// publish-failure message, so true is the only value returned.
        /// </summary>
        public async Task<bool> PostConversationAsync()
        {
            try
            {
                var commApi = FlexService.GetCommsApi(LogInService.AccessToken);
                Conversation = await commApi.Conversations_PostAsync(ConversationCreate, null)
                    .ConfigureAwait(false);
                // post message
                Message = await commApi.ConversationsMessages_PostAsync(Conversation.Id.Value, MessageCreate, null)
                    .ConfigureAwait(false);

                return true;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to publish communication", ex);
            }
        }
    }
}
