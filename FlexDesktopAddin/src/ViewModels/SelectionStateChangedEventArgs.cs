/*
 * Describes one view's selection change as a previous and a current state. CountIncrement turns
 * this into -1, +1 or 0 for a running count.
 */
using Autodesk.Revit.DB;

namespace Flex.Desktop.Addin.ViewModels
{
    public class SelectionStateChangedEventArgs
    {
        public bool PreviousState { get; internal set; }
        public bool CurrentState { get; internal set; }

        public int CountIncrement
        {
            get
            {
                if (PreviousState && !CurrentState) return -1;
                if (!PreviousState && CurrentState) return +1;
                return 0;
            }
        }
        public string ViewId { get; internal set; }
    }
}
