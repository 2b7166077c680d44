/*
 * Carries a schedule's title, settable only inside this assembly, and its columns.
 */
namespace Flex.Desktop.Addin.Services
{
    using System.Collections.Generic;

    public class FlexScheduleDefinition
    {
        public string Title { get; internal set; }
        public List<FlexColumn> Columns { get; set; }
    }
}
