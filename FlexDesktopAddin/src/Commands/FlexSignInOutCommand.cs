/*
 * Toggles sign-in from one ribbon button and then refreshes that button's label. Execute starts
 * SignInAsync, with Revit's main window as the parent, or SignOutAsync without awaiting either
 * one, and then subscribes IdlingHandler to Revit's Idling event. On each idle tick the handler
 * checks LogInService.IsAuthorising, and once that is false it unsubscribes and rewrites the
 * FlexSignIn item's text and tooltip from LogInService. UpdateIconLabels lets other code queue the
 * same refresh.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Flex.Desktop.Common;
using Flex.Revit.Addin.Utilities;
using System.Windows;
using System.Windows.Interop;
using Serilog;

namespace Flex.Desktop.Addin.Commands
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    class FlexSignInOutCommand : IExternalCommand
    {
        Serilog.ILogger log;

        public FlexSignInOutCommand()
        {
            log = Log.ForContext<FlexSignInOutCommand>();
        }

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (!LogInService.IsLoggedIn)
            {
                // The root visual behind Revit's main window handle is cast to a WPF Window to
                // parent the sign-in UI.
                var window = (Window)HwndSource.FromHwnd(commandData.Application.MainWindowHandle).RootVisual;                
                LogInService.SignInAsync(window);
                commandData.Application.Idling += IdlingHandler;
            }
            else
            {

                //no need to post sign out to Revit just pretend its an idling action
                LogInService.SignOutAsync();
                commandData.Application.Idling += IdlingHandler;
            }

            return Result.Succeeded;
        }

        public void UpdateIconLabels(UIApplication uiApp)
        {
            uiApp.Idling += IdlingHandler;
        }

        /// <summary>
        /// The method is static, so the removal inside it matches a subscription added by any
        /// command instance or by UpdateIconLabels.
        /// </summary>
        internal static void IdlingHandler(object sender, IdlingEventArgs e)
        {
            // keep the idling handler until the background sign-in has finished
            if (!LogInService.IsAuthorising)
            {
                (sender as UIApplication).Idling -= IdlingHandler;
                UpdateRibbonIcon(sender as UIApplication);
            }
        }

        private static void UpdateRibbonIcon(UIApplication uiapp)
        {
            var isLoggedIn = LogInService.IsLoggedIn;
          
            // When no ribbon item named FlexSignIn is found, the refresh does nothing.
            var loginItem = uiapp.GetRibbonItemByName("FlexSignIn");
            if (loginItem != null)
            {

                loginItem.ItemText = LogInService.GetSignInStatus();
                loginItem.ToolTip = LogInService.GetToolTip();
            }
        }
    }
}
