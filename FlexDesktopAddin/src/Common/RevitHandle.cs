using System.Windows;
using System.Windows.Interop;
using Autodesk.Revit.UI;

namespace Flex.Desktop.Common
{
    /// <summary>
    /// The host's main window, so that the add-in's windows can be owned by it.
    /// </summary>
    public class RevitHandle
    {
        private readonly UIApplication application;

        public RevitHandle(UIApplication application)
        {
            this.application = application;
        }

        /// <summary>
        /// Makes the host's main window the owner of the window, which then stays in front of it.
        /// </summary>
        public void SetAsOwnerTo(Window window)
        {
            new WindowInteropHelper(window).Owner = application.MainWindowHandle;
        }
    }
}
