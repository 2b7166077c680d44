// Stand-in of the Flex cloud service's client (Xbim.Flex.Client): the called API methods and DTOs,
// working against the local store of CloudStore. See README.md.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Xbim.Flex.Client
{
    /// <summary>A client app of a workspace, with its subscription plan.</summary>
    public class ClientApp
    {
        public string Name { get; set; }
        public SubscriptionPlan SubscriptionPlan { get; set; }
    }

    /// <summary>What a plan allows.</summary>
    public class SubscriptionPlan
    {
        public string Name { get; set; }
        public int? MaximumModelEntities { get; set; }
    }

    /// <summary>A workspace.</summary>
    public class Tenant
    {
        public Guid? TenantId { get; set; }
        public string Name { get; set; }
        public string Identifier { get; set; }
        public string Owner { get; set; }
        public List<ClientApp> ClientApps { get; set; } = new List<ClientApp>();
        public override string ToString() => Name;
    }

    public class AssetCreate
    {
        public string Name { get; set; }
    }

    public class Asset
    {
        public int? AssetId { get; set; }
        public string Name { get; set; }
        public Guid? TenantGuid { get; set; }
        public string TenantIdentifier { get; set; }
    }

    public class ModelCreate
    {
        public int AssetId { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        public string Revision { get; set; }
    }

    public class Model
    {
        public int? AssetModelId { get; set; }
        public int AssetId { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        public string Revision { get; set; }
        public Guid? TenantGuid { get; set; }
        public List<Guid> Files { get; set; } = new List<Guid>();
    }

    /// <summary>A list of results.</summary>
    public class ODataResponse<T>
    {
        public List<T> Value { get; set; }
    }

    /// <summary>The Flex API: assets, models and model files of a workspace.</summary>
    public class FlexAPI
    {
        private readonly HttpClient httpClient;

        public FlexAPI(HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        /// <summary>
        /// This is never read in the stub: the calls use CloudStore, and the HttpClient serves only
        /// to carry the bearer token.
        /// </summary>
        public string BaseUrl { get; set; }

        private Tenant Authorise(string tenant)
        {
            var user = CloudStore.Authorise(httpClient) ?? throw new ApiException("Unauthorized", 401);
            return CloudStore.Load<Tenant>("tenants").FirstOrDefault(t => t.Owner == user && (t.Identifier == tenant || t.TenantId.ToString() == tenant))
                ?? throw new ApiException("Tenant not found", 404);
        }

        public Task<ODataResponse<Asset>> Assets_GetAsync(string tenantId)
        {
            var tenant = Authorise(tenantId);
            return Task.FromResult(new ODataResponse<Asset> { Value = CloudStore.Load<Asset>("assets").Where(a => a.TenantGuid == tenant.TenantId).ToList() });
        }

        public Task<Asset> Assets_PostAsync(AssetCreate body, string tenantId)
        {
            var tenant = Authorise(tenantId);
            var asset = new Asset { Name = body.Name, TenantGuid = tenant.TenantId, TenantIdentifier = tenant.Identifier };
            return Task.FromResult(CloudStore.Add("assets", asset, (a, id) => a.AssetId = id));
        }

        public Task<Model> Models_PostAsync(ModelCreate body, string tenantId)
        {
            var tenant = Authorise(tenantId);
            if (!CloudStore.Load<Asset>("assets").Any(a => a.AssetId == body.AssetId && a.TenantGuid == tenant.TenantId))
                throw new ApiException("Asset not found", 404);
            var model = new Model { AssetId = body.AssetId, Name = body.Name, Status = body.Status, Revision = body.Revision, TenantGuid = tenant.TenantId };
            return Task.FromResult(CloudStore.Add("models", model, (m, id) => m.AssetModelId = id));
        }

        /// <summary>Stores the file as the model's content.</summary>
        public Task ModelfilesUpload_PostAsync(FileParameter file, string assetName, string tenantId, string segmentName, int? assetId = null, int? modelId = null)
        {
            Authorise(tenantId);
            var models = CloudStore.Load<Model>("models");
            var model = models.FirstOrDefault(m => m.AssetModelId == modelId && m.AssetId == assetId)
                ?? throw new ApiException("Model not found", 404);
            model.Files.Add(CloudStore.StoreFile(file.Data, file.FileName));
            CloudStore.Save("models", models);
            return Task.CompletedTask;
        }
    }
}
