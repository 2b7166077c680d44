/*
 * Two-valued choice: TYPE, which is value 0 and the default, or INSTANCE.
 */
namespace Flex.Desktop.Addin.ViewModels
{
    public enum TypeOrInstance
    {
        TYPE,
        INSTANCE
    }
}
