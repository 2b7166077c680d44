/*
 * Creates and binds Revit shared parameters through a scratch shared-parameter file in the app
 * data folder. GetSharedParamDefinition reuses or adds a definition in a fixed group of that file.
 * CreateSharedParam binds a definition to categories as a type or instance parameter, merging with
 * any existing binding. The name-based overload runs both steps in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Flex.Desktop.Common;

namespace Flex.Desktop.Addin.Utilities
{
    internal class SharedParamUtil
    {
        private const string tempGroupName = "TemporalParameters";

        internal static Definition GetSharedParamDefinition(Document document, string name, ParameterType type)
        {
            var tempFile = Path.Combine(Constants.AppDataDir, "TemporalSharedParameters.txt");
            if (!File.Exists(tempFile))
                File.Create(tempFile).Close();
            
            // Changes the application-wide shared parameter file setting to the scratch file, and
            // the setting stays changed after this call.
            document.Application.SharedParametersFilename = tempFile;
            var sharedParametersFile = document.Application.OpenSharedParameterFile();
            var tempGroup = sharedParametersFile.Groups.FirstOrDefault(g => g.Name == tempGroupName) ??
                            sharedParametersFile.Groups.Create(tempGroupName);
            var extDefOpts = new ExternalDefinitionCreationOptions(name, type);
            // An existing definition is matched by name only, so a later call with the same name
            // but a different type returns the first definition unchanged.
            return tempGroup.Definitions.FirstOrDefault(d => d.Name == name) ?? tempGroup.Definitions.Create(extDefOpts);
        }

        internal static void CreateSharedParam(Document document, Definition definition, IEnumerable<Category> categories, bool instance)
        {
            var app = document.Application;
            if (document.ParameterBindings.Contains(definition))
            {
                var binding = document.ParameterBindings[definition];
                var oldCategories = (binding as ElementBinding).Categories;
                var wasInstanceBinding = binding is InstanceBinding;
                // A type binding cannot be turned into an instance binding. A former instance
                // binding requested as type is allowed and becomes a type binding.
                if (instance && !wasInstanceBinding)
                    throw new Exception("Inconsistent property binding");
                //create a new category set for this definition
                var cats = new HashSet<Category>(categories);
                // Old categories are added to the new ones, so rebinding only widens the set. For
                // example, {Walls} bound earlier plus {Doors} now gives {Walls, Doors}.
                foreach (var oldCategory in oldCategories)
                {
                    cats.Add(oldCategory as Category);
                }
                var catSet = app.Create.NewCategorySet();
                foreach (Category cat in cats)
                {
                    catSet.Insert(cat);
                }

                binding = !instance ? app.Create.NewTypeBinding(catSet) : app.Create.NewInstanceBinding(catSet);

                // ReInsert replaces the existing binding for the definition.
                document.ParameterBindings.ReInsert(definition, binding);
            }
            else
            {
                // this parameter has not been bound to some category yet
                var catSet = app.Create.NewCategorySet();
                foreach (Category cat in categories)
                {
                    catSet.Insert(cat);
                }
                Binding binding;
                if (!instance)
                    binding = app.Create.NewTypeBinding(catSet);
                else
                    binding = app.Create.NewInstanceBinding(catSet);

                document.ParameterBindings.Insert(definition, binding);
            }
        }

        internal static void CreateSharedParam(Document document, string name, ParameterType type, IEnumerable<Category> categories, bool instance)
        {
            var definition = GetSharedParamDefinition(document, name, type);
            CreateSharedParam(document, definition, categories, instance);
        }

    }
}
