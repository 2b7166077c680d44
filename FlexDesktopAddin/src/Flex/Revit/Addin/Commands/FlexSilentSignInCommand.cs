using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.ExtensibleStorage;
using System;
using Flex.Desktop.Common;
using Serilog;

namespace Flex.Revit.Addin.Commands
{
    /// <summary>
    /// Signs the user in to Flex silently when they are not logged in
    /// and silent login is supported.
    /// </summary>
    public class FlexSilentSignInCommand : IExternalCommand
    {
        private ILogger log;

        /// <summary>
        /// Default constructor
        /// </summary>
        public FlexSilentSignInCommand()
        {
            this.log = Log.ForContext<FlexSilentSignInCommand>();
        }

        /// <summary>
        /// ExternalCommand execute method
        /// </summary>
        /// <param name="commandData"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Delegates so the sign-in can also be started from code that holds only a
            // UIApplication.
            return Execute(commandData.Application);
        }

        /// <summary>
        /// Main command function
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        public Result Execute(UIApplication application)
        {
            // Not awaited. Succeeded is returned as soon as sign-in has started, so the result
            // says nothing about whether sign-in worked.
            this.SilentLogin();
            return Result.Succeeded;
        }

        private async void SilentLogin()
        {
            // Does nothing when already signed in or when silent sign-in isn't supported.
            if (!LogInService.IsLoggedIn && LogInService.SupportsSilentLogin)
                await LogInService.SilentLogin();
        }
    }


}
