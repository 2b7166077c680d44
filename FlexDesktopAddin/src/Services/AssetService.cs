/*
 * Looks up or creates a Flex asset matching the view model's building name in the active tenant,
 * and creates a new model under a given asset. Both methods call a Flex API client built from the
 * login access token. GetOrCreateAssetAsync also copies the tenant's id, name and identifier into
 * the view model.
 */
using Flex.Desktop.Addin.ViewModels;
using Flex.Desktop.Common;
using System;
using System.Dynamic;
using System.Threading.Tasks;
using Xbim.Flex.Client;

namespace Flex.Desktop.Addin.Services
{
    public static class AssetService
    {
        public static async Task<Asset> GetOrCreateAssetAsync(MessageViewModel mvm)
        {
            // Returns null when not logged in or when no tenant is active, and the view model is
            // then left untouched.
            if (LogInService.IsLoggedIn)
            {
                FlexAPI api = FlexService.GetFlexApi(LogInService.AccessToken);
                Asset theAsset = null;
                // Get by building name
                var tenant = TenantService.ActiveTenant;
                if (tenant != null)
                {
                    mvm.TenantId = tenant.TenantId.Value;
                    mvm.TenantName = tenant.Name;
                    mvm.TenantIdentifier = tenant.Identifier;
                    foreach (var asset in (await api.Assets_GetAsync(tenant.Identifier)
                        .ConfigureAwait(false)).Value)
                    {
                        // Names match case-insensitively, so an asset named "HQ" is reused for
                        // building name "hq". The first match in the listing wins.
                        if (string.Compare(asset.Name, mvm.BuildingName, ignoreCase: true) == 0)
                        {
                            theAsset = asset;
                            break;
                        }
                    }

                    // Create new asset if needed
                    if (theAsset is null)
                    {
                        var newAsset = new AssetCreate()
                        {
                            Name = mvm.BuildingName
                        };
                        theAsset = await api.Assets_PostAsync(newAsset, tenant.Identifier)
                            .ConfigureAwait(false);
                    }

                    return theAsset;
                }
            }

            return null;
        }
        public static async Task<Model> CreateModelAsync(Asset asset)
        {
            var api = FlexService.GetFlexApi(LogInService.AccessToken);
            // Create new model in the asset
            var model = new ModelCreate()
            {
                AssetId = asset.AssetId.Value,
                Name = Guid.NewGuid().ToString().ToLowerInvariant(),
                Status = "Communication",
                Revision = "A",
            };

            // Each call makes a new model with a fresh lowercase GUID as its name, status
            // Communication and revision A, posted under the asset's tenant GUID as a string.
            return await api.Models_PostAsync(model, asset.TenantGuid.ToString());
        }
    }
}
