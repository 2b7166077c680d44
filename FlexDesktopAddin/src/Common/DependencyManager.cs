using System;
using System.IO;
using System.Reflection;

namespace Flex.Desktop.Common
{
    /// <summary>
    /// Resolves the add-in's dependent assemblies from the add-in's own folder, which the host does
    /// not probe.
    /// </summary>
    public static class DependencyManager
    {
        public static void Initialise()
        {
            AppDomain.CurrentDomain.AssemblyResolve += ResolveFromAddinFolder;
        }

        private static Assembly ResolveFromAddinFolder(object sender, ResolveEventArgs args)
        {
            var folder = Path.GetDirectoryName(typeof(DependencyManager).Assembly.Location);
            var path = Path.Combine(folder, new AssemblyName(args.Name).Name + ".dll");
            return File.Exists(path) ? Assembly.LoadFrom(path) : null;
        }
    }
}
