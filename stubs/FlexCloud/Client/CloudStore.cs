// Stand-in of the Flex cloud service: a small working replacement that keeps what the clients send
// in a local folder. See README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;

namespace Xbim.Flex.Client
{
    /// <summary>
    /// The service's store: one JSON file a collection and a folder of uploaded files, in the
    /// folder named by FLEX_CLOUD_STORE (default: the user's application data, Xbim/Flex/Cloud).
    /// </summary>
    public static class CloudStore
    {
        private static readonly object gate = new object();
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto, Formatting = Formatting.Indented };

        public static string Folder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("FLEX_CLOUD_STORE");
                if (string.IsNullOrEmpty(folder))
                    folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Xbim", "Flex", "Cloud");
                Directory.CreateDirectory(folder);
                return folder;
            }
        }

        public static List<T> Load<T>(string collection)
        {
            lock (gate)
            {
                var path = Path.Combine(Folder, collection + ".json");
                return File.Exists(path) ? JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(path), settings) : new List<T>();
            }
        }

        public static void Save<T>(string collection, List<T> items)
        {
            lock (gate)
                File.WriteAllText(Path.Combine(Folder, collection + ".json"), JsonConvert.SerializeObject(items, settings));
        }

        /// <summary>Adds an item, giving it the next id of its collection.</summary>
        public static T Add<T>(string collection, T item, Action<T, int> setId)
        {
            lock (gate)
            {
                var items = Load<T>(collection);
                setId(item, items.Count + 1);
                items.Add(item);
                Save(collection, items);
                return item;
            }
        }

        /// <summary>A sign-in's token, which the API calls must carry.</summary>
        public static string IssueToken(string user)
        {
            var token = Guid.NewGuid().ToString("N");
            Add("tokens", new TokenRecord { Token = token, User = user }, (t, i) => { });
            return token;
        }

        public static void RevokeToken(string token) =>
            Save("tokens", Load<TokenRecord>("tokens").Where(t => t.Token != token).ToList());

        /// <summary>The user that the client's bearer token was issued to, or null when none was.</summary>
        public static string Authorise(HttpClient client)
        {
            var token = client?.DefaultRequestHeaders.Authorization?.Parameter;
            return Load<TokenRecord>("tokens").FirstOrDefault(t => !string.IsNullOrEmpty(token) && t.Token == token)?.User;
        }

        /// <summary>Keeps an uploaded file; returns the id it is stored under.</summary>
        public static Guid StoreFile(Stream data, string name)
        {
            var id = Guid.NewGuid();
            var folder = Path.Combine(Folder, "files");
            Directory.CreateDirectory(folder);
            using (var file = File.Create(Path.Combine(folder, id.ToString("N") + "-" + Path.GetFileName(name))))
                data.CopyTo(file);
            return id;
        }

        public class TokenRecord
        {
            public string Token { get; set; }
            public string User { get; set; }
        }
    }

    /// <summary>A failed API call.</summary>
    public class ApiException : Exception
    {
        public ApiException(string message, int statusCode) : base(message)
        {
            StatusCode = statusCode;
        }

        public int StatusCode { get; }
    }

    /// <summary>A file sent to the API.</summary>
    public class FileParameter
    {
        public FileParameter(Stream data, string fileName, string contentType)
        {
            Data = data;
            FileName = fileName;
            ContentType = contentType;
        }

        public Stream Data { get; }
        public string FileName { get; }
        public string ContentType { get; }
    }
}
