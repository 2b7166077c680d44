/*
 * Pairs an attribute name with a sort-order string, both settable only inside this assembly.
 */
namespace Flex.Desktop.Addin.Services
{
    public class FlexSortGroup
    {
        public FlexSortGroup()
        {
        }

        public string AttributeName { get; internal set; }

        public string SortOrder { get; internal set; }
    }
}
