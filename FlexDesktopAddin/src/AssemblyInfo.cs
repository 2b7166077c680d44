[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Flex.Revit.Addin.Tests")]
