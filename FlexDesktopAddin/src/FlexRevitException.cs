using System;

namespace Flex.Desktop.Addin
{
    /// <summary>
    /// A failure of the add-in's own work with the host, shown to the user by the command handler.
    /// </summary>
    public class FlexRevitException : Exception
    {
        public FlexRevitException(string message) : base(message)
        {
        }

        public FlexRevitException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
