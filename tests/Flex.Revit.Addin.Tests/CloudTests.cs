using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Autodesk.Revit.UI;
using Flex.Desktop.Addin.Commands;
using Flex.Desktop.Addin.Services;
using Flex.Desktop.Common;
using Flex.Revit.Addin.Commands;
using Flex.Revit.Addin.Services;
using Flex.Revit.Addin.Utilities;
using Xbim.Flex.Client;
using Xbim.Flex.Comms.Client;
using Xunit;
using File = System.IO.File;

namespace Flex.Revit.Addin.Tests
{
    [Collection("Host")]
    public class CloudTests
    {
        /// <summary>
        /// A new definition is built for each test, so the Conversation and Message that posting
        /// fills in never carry over; the message points at asset 1 and model 1, and the subject is
        /// empty.
        /// </summary>
        private static ConversationDefinition Definition() => new ConversationDefinition
        {
            ConversationCreate = new ConversationCreate { Subject = "", BuildingName = "Sample Building", Location = new Point { Latitude = 55, Longitude = -1.6 } },
            MessageCreate = new MessageCreate { AssetId = 1, ModelId = 1 }
        };

        [Fact]
        public void PostConversation_creates_the_conversation_and_its_first_message()
        {
            new Host();
            Host.SignIn();
            var definition = Definition();

            // Result blocks until the post completes; the checks below then look for both records
            // in the store.
            Assert.True(definition.PostConversationAsync().Result);

            Assert.True(definition.IsValid);
            // Single() needs exactly one stored conversation, so this test depends on the store
            // holding none before it runs.
            Assert.Equal(definition.Conversation.Id, CloudStore.Load<Conversation>("conversations").Single().Id);
            var message = CloudStore.Load<Message>("messages").Single();
            Assert.Equal(definition.Message.Id, message.Id);
            // The stored message is linked to the conversation created in the same call.
            Assert.Equal(definition.Conversation.Id, message.ConversationId);
            LogInService.SignOutAsync().Wait();
        }

        [Fact]
        public void PostConversation_fails_when_signed_out()
        {
            new Host();
            LogInService.SignOutAsync().Wait();

            // Wait() wraps the faulted task's exception in an AggregateException, and that
            // exception in turn wraps the ApiException, hence the two InnerException steps.
            var error = Assert.Throws<AggregateException>(() => Definition().PostConversationAsync().Wait());

            Assert.IsType<Xbim.Flex.Comms.Client.ApiException>(error.InnerException.InnerException);
            // A rejected post stores nothing.
            Assert.Empty(CloudStore.Load<Conversation>("conversations"));
        }

        [Fact]
        public void CreateModel_adds_a_model_to_the_asset_in_the_signed_in_workspace()
        {
            new Host();
            Host.SignIn();
            try
            {
                // Single() requires the signed-in account to see exactly one workspace, which the
                // ribbon test below relies on too.
                var tenant = TenantService.Tenants.Single();
                var api = FlexService.GetFlexApi(LogInService.AccessToken);
                // The asset is created straight through the API under the tenant's identifier, so
                // only CreateModelAsync is under test.
                var asset = api.Assets_PostAsync(new AssetCreate { Name = "Sample Building" }, tenant.Identifier).Result;
                var model = AssetService.CreateModelAsync(asset).Result;

                Assert.Equal(asset.AssetId, model.AssetId);
                Assert.Equal(model.AssetModelId, CloudStore.Load<Model>("models").Single().AssetModelId);
            }
            finally
            {
                // Signing out in finally keeps a failed assertion from leaving the static session
                // signed in for the next test.
                LogInService.SignOutAsync().Wait();
            }
        }

        [Fact]
        public void Idling_handlers_update_the_ribbon_items_from_the_new_state()
        {
            var host = new Host();
            // A controlled application over the host's application, built only to create the tab,
            // panel and buttons that the idling handlers look up by name.
            var controlled = new UIControlledApplication(host.Application, null);
            controlled.CreateRibbonTab("Flex");
            var panel = controlled.CreateRibbonPanel("Flex", "Flex Communications");
            panel.AddItem(new PushButtonData("FlexSignIn", "Sign In", "", typeof(FlexSignInOutCommand).FullName));
            // The tenant button starts hidden; after idling it must have its text set and still be
            // hidden.
            panel.AddItem(new PushButtonData("FlexTenant", "no tenant", "", typeof(FlexTenantSwitcherCommand).FullName)).Visible = false;
            Host.SignIn();
            try
            {
                host.UI.Idling += FlexSignInOutCommand.IdlingHandler;
                host.UI.Idling += FlexTenantSwitcherCommand.IdlingHandler;
                // One idling pass runs both handlers, which read the signed-in state and rewrite
                // the buttons.
                host.UI.RaiseIdling();

                var signIn = host.UI.GetRibbonItemByName("FlexSignIn");
                Assert.Equal("Sign Out", signIn.ItemText);
                Assert.Equal(LogInService.GetToolTip(), signIn.ToolTip);
                // Looked up through RevitUIHelper rather than host.UI, so both lookups are
                // exercised.
                var tenant = RevitUIHelper.GetRibbonItemByName(host.UI, "FlexTenant");
                Assert.Equal(TenantService.ActiveTenant.Name, tenant.ItemText);
                // One workspace: nothing to switch to.
                Assert.False(tenant.Visible);
            }
            finally
            {
                LogInService.SignOutAsync().Wait();
            }
        }

        [Fact]
        public void Model_zip_holds_every_exported_file()
        {
            // A fresh folder named by a GUID in its 32-digit N form, so runs never share files.
            var folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            var files = new[] { "model.ifc", "model-link.ifc" }.Select(n => Path.Combine(folder, n)).ToList();
            // Each file's content is its own path, which is enough to make it non-empty.
            files.ForEach(f => File.WriteAllText(f, f));

            ModelProcessingService.MergeModelsIntoZipArchive(files, Path.Combine(folder, "model.zip"));

            using (var zip = ZipFile.OpenRead(Path.Combine(folder, "model.zip")))
                Assert.Equal(new[] { "model.ifc", "model-link.ifc" }, zip.Entries.Select(e => e.FullName));
        }
    }
}
