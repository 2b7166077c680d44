// Stand-in of the Flex workspace and billing service (part of Flex.Desktop.Common): the user's
// workspaces from the cloud stand-in's store. Billing answers unpaid: every workspace is on the
// free plan. See README.md.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xbim.Flex.Client;

namespace Flex.Desktop.Common
{
    /// <summary>The signed-in user's workspaces and the active one.</summary>
    public static class TenantService
    {
        /// <summary>The free plan's element limit.</summary>
        public const int FreePlanMaximumModelEntities = 50000;

        private static string ActiveFile => Path.Combine(Constants.AppDataDir, "tenant.txt");

        static TenantService()
        {
            LogInService.LoggedInStatusChanged += (s, e) =>
            {
                if (e.IsLoggedIn)
                    Load();
                else
                {
                    Tenants = null;
                    ActiveTenant = null;
                }
            };
            // First used after a sign-in: load now.
            if (LogInService.IsLoggedIn)
                Load();
        }

        public static bool IsLoading { get; private set; }
        public static IEnumerable<Tenant> Tenants { get; private set; }
        public static Tenant ActiveTenant { get; private set; }

        /// <summary>Makes the workspace active; it is kept for the next start.</summary>
        public static void SetActiveTenant(Tenant tenant)
        {
            ActiveTenant = tenant;
            File.WriteAllText(ActiveFile, tenant?.Identifier ?? "");
        }

        private static void Load()
        {
            IsLoading = true;
            try
            {
                var user = LogInService.User.Identity.Name;
                var all = CloudStore.Load<Tenant>("tenants");
                if (!all.Any(t => t.Owner == user))
                {
                    // First sign-in: a personal workspace on the free plan.
                    all.Add(new Tenant
                    {
                        TenantId = Guid.NewGuid(),
                        Name = user + "'s workspace",
                        Identifier = user.ToLowerInvariant(),
                        Owner = user,
                        ClientApps = new List<ClientApp>
                        {
                            new ClientApp { Name = "Flex", SubscriptionPlan = new SubscriptionPlan { Name = "Free", MaximumModelEntities = FreePlanMaximumModelEntities } }
                        }
                    });
                    CloudStore.Save("tenants", all);
                }
                Tenants = all.Where(t => t.Owner == user).ToList();
                var kept = File.Exists(ActiveFile) ? File.ReadAllText(ActiveFile) : null;
                ActiveTenant = Tenants.FirstOrDefault(t => t.Identifier == kept) ?? Tenants.First();
            }
            finally
            {
                IsLoading = false;
            }
        }
    }
}
