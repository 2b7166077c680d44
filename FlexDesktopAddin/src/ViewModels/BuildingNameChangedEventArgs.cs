/*
 * Carries the previous and new building names to handlers. Both are fixed at construction.
 */
using System;

namespace Flex.Desktop.Addin.ViewModels
{
    public class BuildingNameChangedEventArgs : EventArgs
    {
        public BuildingNameChangedEventArgs(string oldName, string newName)
        {
            this.OldName = oldName;
            this.NewName = newName;
        }

        public string OldName { get; private set; }
        public string NewName { get; private set; }
    }
}
