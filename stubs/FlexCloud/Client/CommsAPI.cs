// Stand-in of the Flex cloud service's messaging client (Xbim.Flex.Comms.Client): the called API
// methods and DTOs, working against the local store of CloudStore. See README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xbim.Flex.Client;

namespace Xbim.Flex.Comms.Client
{
    public enum Snapshot_type { Item0 }
    public enum ScheduleColumnHeadingOrientation { Horizontal, Vertical }
    public enum ScheduleColumnHorizontalAlignment { Left, Center, Right }

    public class Point
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class ConversationCreate
    {
        public int AssetId { get; set; }
        public Guid TenantId { get; set; }
        public string Subject { get; set; }
        public string Address { get; set; }
        public string BuildingName { get; set; }
        public Point Location { get; set; }
    }

    public class Conversation : ConversationCreate
    {
        public int? Id { get; set; }
    }

    public class MessageCreate
    {
        public int AssetId { get; set; }
        public int ModelId { get; set; }
    }

    public class MessageUpdate
    {
        public int Id { get; set; }
        public MessageContent Content { get; set; }
        public Viewpoint DefaultView { get; set; }
        public double TrueNorthAngle { get; set; }
    }

    public class Message
    {
        public int? Id { get; set; }
        public int? ConversationId { get; set; }
        public int AssetId { get; set; }
        public int ModelId { get; set; }
        public MessageContent Content { get; set; }
        public Viewpoint DefaultView { get; set; }
        public double TrueNorthAngle { get; set; }
        public List<Blob> Files { get; set; } = new List<Blob>();
    }

    public class MessageContent
    {
        public List<MessagePart> Parts { get; set; } = new List<MessagePart>();
    }

    /// <summary>A part of a message's content.</summary>
    public abstract class MessagePart
    {
        public string Html { get; set; }
        public string ExternalReference { get; set; }
    }

    public class Text : MessagePart { }

    public class View : MessagePart
    {
        public Viewpoint Viewpoint { get; set; }
        public File File { get; set; }
    }

    public class Sheet : MessagePart
    {
        public int Height { get; set; }
        public int Width { get; set; }
        public Snapshot Snapshot { get; set; }
        public File File { get; set; }
        public List<SheetPart> Parts { get; set; }
    }

    public class SheetPart
    {
        public int Height { get; set; }
        public int Width { get; set; }
        public int OffsetX { get; set; }
        public int OffsetY { get; set; }
        public View View { get; set; }
    }

    public class Schedule : MessagePart
    {
        public string ScheduleName { get; set; }
        public List<ScheduleColumn> Columns { get; set; }
        public int NumberOfRows { get; set; }
    }

    public class ScheduleColumn
    {
        public string ColumnName { get; set; }
        public ScheduleColumnHeadingOrientation HeadingOrientation { get; set; }
        public ScheduleColumnHorizontalAlignment HorizontalAlignment { get; set; }
    }

    public class Snapshot
    {
        public string Snapshot_data { get; set; }
        public Snapshot_type Snapshot_type { get; set; }
    }

    public class File
    {
        public string ContentType { get; set; }
        public string FileName { get; set; }
        public string Path { get; set; }
        public string Provider { get; set; }
    }

    /// <summary>A stored upload.</summary>
    public class Blob
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string ContentType { get; set; }
        public string ExternalReference { get; set; }
    }

    public class PerspectiveCamera
    {
        public double[] Camera_view_point { get; set; }
        public double[] Camera_direction { get; set; }
        public double[] Camera_up_vector { get; set; }
        public double Field_of_view { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class OrthogonalCamera
    {
        public double[] Camera_view_point { get; set; }
        public double[] Camera_direction { get; set; }
        public double[] Camera_up_vector { get; set; }
        public double View_to_world_scale { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    public class ClippingPlane
    {
        public double[] Location { get; set; }
        public double[] Direction { get; set; }
    }

    public class Viewpoint
    {
        public string Guid { get; set; }
        public PerspectiveCamera Perspective_camera { get; set; }
        public OrthogonalCamera Orthogonal_camera { get; set; }
        public ICollection<ClippingPlane> Clipping_planes { get; set; }
        public Snapshot Snapshot { get; set; }
    }

    /// <summary>A failed API call.</summary>
    public class ApiException : Xbim.Flex.Client.ApiException
    {
        public ApiException(string message, int statusCode) : base(message, statusCode)
        {
        }
    }

    /// <summary>A file sent to the API.</summary>
    public class FileParameter : Xbim.Flex.Client.FileParameter
    {
        public FileParameter(Stream data, string fileName, string contentType) : base(data, fileName, contentType)
        {
        }
    }

    /// <summary>The Comms API: conversations, their messages and the messages' files.</summary>
    public class CommsAPI
    {
        private static readonly JsonSerializerSettings Typed = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };
        private readonly HttpClient httpClient;

        public CommsAPI(HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        /// <summary>
        /// BaseUrl is stored but never read in this stub: every call goes to the local CloudStore
        /// files, and the HttpClient only supplies the bearer token. The service client instead
        /// sends HTTP requests to this address.
        /// </summary>
        public string BaseUrl { get; set; }

        private void Authorise()
        {
            if (CloudStore.Authorise(httpClient) == null)
                throw new ApiException("Unauthorized", 401);
        }

        /// <summary>
        /// The tenant argument is not used here, so conversations from every workspace share one
        /// collection and get ids counted across all of it.
        /// </summary>
        public Task<Conversation> Conversations_PostAsync(ConversationCreate body, string tenant)
        {
            Authorise();
            var conversation = JsonConvert.DeserializeObject<Conversation>(JsonConvert.SerializeObject(body));
            return Task.FromResult(CloudStore.Add("conversations", conversation, (c, id) => c.Id = id));
        }

        /// <summary>
        /// Only the conversation's existence is checked here. The tenant is ignored, and the
        /// message starts with empty content and no files.
        /// </summary>
        public Task<Message> ConversationsMessages_PostAsync(int conversationId, MessageCreate body, string tenant)
        {
            Authorise();
            if (!CloudStore.Load<Conversation>("conversations").Any(c => c.Id == conversationId))
                throw new ApiException("Conversation not found", 404);
            var message = new Message { ConversationId = conversationId, AssetId = body.AssetId, ModelId = body.ModelId };
            return Task.FromResult(CloudStore.Add("messages", message, (m, id) => m.Id = id));
        }

        public Task<Message> ConversationsMessages_PatchAsync(int conversationId, int messageId, MessageUpdate body)
        {
            Authorise();
            var messages = CloudStore.Load<Message>("messages");
            var message = messages.FirstOrDefault(m => m.Id == messageId && m.ConversationId == conversationId)
                ?? throw new ApiException("Message not found", 404);
            // Parts are kept with their kind, as the service keeps them.
            message.Content = JsonConvert.DeserializeObject<MessageContent>(JsonConvert.SerializeObject(body.Content, Typed), Typed);
            message.DefaultView = body.DefaultView;
            message.TrueNorthAngle = body.TrueNorthAngle;
            CloudStore.Save("messages", messages);
            return Task.FromResult(message);
        }

        /// <summary>
        /// The contentLength argument is ignored in this stub. The whole stream is copied into the
        /// local files folder, and the blob gets a fresh GUID.
        /// </summary>
        public Task<Blob> ConversationsMessagesFiles_PostAsync(int conversationId, int messageId, FileParameter file, long? contentLength, string externalReference)
        {
            Authorise();
            var messages = CloudStore.Load<Message>("messages");
            var message = messages.FirstOrDefault(m => m.Id == messageId && m.ConversationId == conversationId)
                ?? throw new ApiException("Message not found", 404);
            var blob = new Blob { Id = CloudStore.StoreFile(file.Data, file.FileName), Name = file.FileName, ContentType = file.ContentType, ExternalReference = externalReference };
            message.Files.Add(blob);
            CloudStore.Save("messages", messages);
            return Task.FromResult(blob);
        }
    }
}
