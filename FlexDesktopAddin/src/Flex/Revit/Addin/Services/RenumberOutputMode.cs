using System.IO;
using Microsoft.Extensions.Logging;

namespace Flex.Revit.Addin.Services
{
    /// <summary>
    /// EntireFile is the zero value and therefore the default. The last two modes pair an output
    /// scope with how the writer is left.
    /// </summary>
    public enum RenumberOutputMode
    {
        /// <summary>
        /// The entire file is output (Default)
        /// </summary>
        EntireFile,
        /// <summary>
        /// Only DATA and ENDSEC SECTIONS are output
        /// </summary>
        EntitiesOnly,
        /// <summary>
        /// The entire file is output and the StreamWriter is left open
        /// </summary>
        LeaveOpen,
        /// <summary>
        /// Only DATA and ENDSEC SECTIONS are output and the StreamWriter is closed on completion
        /// </summary>
        EntitiesOnlyThenClose
    }
}
