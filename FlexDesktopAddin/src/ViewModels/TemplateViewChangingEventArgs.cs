/*
 * Carries the outgoing and incoming template of a template switch. MessageViewModel raises it
 * before the new template is stored, so CurrentTemplate is still the active one.
 */
using Flex.Revit.Addin.ViewModels;
using System;

namespace Flex.Desktop.Addin.ViewModels
{
    public class TemplateViewChangingEventArgs : EventArgs
    {
        public TemplateViewChangingEventArgs(FlexTemplateSettings current, FlexTemplateSettings next)
        {
            CurrentTemplate = current;
            NextTemplate = next;
        }
        public FlexTemplateSettings CurrentTemplate { get; private set; }
        public FlexTemplateSettings NextTemplate { get; private set; }
    }
}
