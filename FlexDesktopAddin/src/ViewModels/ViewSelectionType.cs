/*
 * Two options: GeneralLayout, which is value 0 and the default, or OnOfEach.
 */
namespace Flex.Desktop.Addin.ViewModels
{
    public enum ViewSelectionType
    {
        GeneralLayout,
        OnOfEach
    }
}
