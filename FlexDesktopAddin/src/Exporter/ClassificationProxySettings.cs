/*
 * Reads classification source names stored in Revit extensible storage. It looks up the schema by
 * its fixed id, keeps the DataStorage elements from document.Get that carry that schema, and
 * returns each one's ClassificationSource string, skipping blanks. An unregistered schema or no
 * matching storage yields an empty sequence.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Flex.Desktop.Addin.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Flex.Desktop.Addin.Exporter
{
    internal class ClassificationProxySettings
    {
        private static Guid s_schemaId = new Guid("9A5A28C2-DDAC-4828-8B8A-3EE97118017A");
        private const string s_ClassificationSource = "ClassificationSource";

        public static IEnumerable<string> GetNames(Document document)
        {
            var schema =  Schema.Lookup(s_schemaId);
            if (schema == null)
            {
                return Enumerable.Empty<string>();
            }
            var storages = document.Get<DataStorage>()
                .Where(s => s.GetEntitySchemaGuids().Any(g => g == s_schemaId))
                .ToList();
            if (storages.Count == 0)
            {
                return Enumerable.Empty<string>();
            }

            // The result is deferred: entity fields are read again each time the sequence is
            // enumerated.
            return storages.Select(s => s.GetEntity(schema)?.Get<string>(s_ClassificationSource))
                .Where(s => !string.IsNullOrWhiteSpace(s));
        }

        public ClassificationProxySettings() { }
    }
}
