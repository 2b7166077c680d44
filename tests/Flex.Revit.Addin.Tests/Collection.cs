using Xunit;

namespace Flex.Revit.Addin.Tests
{
    /// <summary>The tests share the host's static state (sign-in, updaters, external events), so they run one at a time.</summary>
    [CollectionDefinition("Host", DisableParallelization = true)]
    public class HostCollection
    {
    }
}
