/*
 * Event data that names, by unique id, the model being uploaded. The id is fixed at construction.
 */
using System;

namespace Flex.Desktop.Addin.ExternalEvents
{
    public class ModelUploadingEventArgs : EventArgs
    {
        public ModelUploadingEventArgs(string modelUniqueId)
        {
            ModelUniqueId = modelUniqueId;
        }

        public string ModelUniqueId { get; }
    }
}
