using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Flex.Revit.Addin.ViewModels
{
    /// <summary>
    /// The add-in's settings for one document, kept in extensible storage on its project
    /// information: the workspace, the asset, the templates and the last template used.
    /// </summary>
    public class FlexSettings
    {
        private static readonly Guid schemaId = new Guid("0D8C5C7E-3B4A-4F59-8E61-2A7F1C9B5D43");
        private static readonly XmlSerializer templatesSerializer = new XmlSerializer(typeof(List<FlexTemplateSettings>));

        public string TenantId { get; set; }
        public int AssetId { get; set; }
        public string LastTemplateName { get; set; }
        public List<FlexTemplateSettings> MessageTemplateSettings { get; set; } = new List<FlexTemplateSettings>();

        /// <summary>
        /// Writes the settings to the document; the caller holds the transaction.
        /// </summary>
        public void Save(Document doc)
        {
            var schema = GetSchema();
            var projInfo = doc.ProjectInformation;
            var flexEntity = projInfo.GetEntity(schema);
            if (!flexEntity.IsValid())
                flexEntity = new Entity(schema);

            var templates = new StringWriter();
            templatesSerializer.Serialize(templates, MessageTemplateSettings);
            flexEntity.Set<string>(schema.GetField("TenantId"), TenantId);
            flexEntity.Set<int>(schema.GetField("AssetId"), AssetId);
            flexEntity.Set<string>(schema.GetField("LastTemplateName"), LastTemplateName);
            flexEntity.Set<string>(schema.GetField("MessageTemplateSettings"), templates.ToString());
            projInfo.SetEntity(flexEntity);
        }

        /// <summary>
        /// Reads the settings stored in the document; an empty template list when none are.
        /// </summary>
        public static FlexSettings Load(Document doc)
        {
            var schema = GetSchema();
            var settings = new FlexSettings();
            var flexEntity = doc.ProjectInformation.GetEntity(schema);
            if (flexEntity.IsValid())
            {
                settings.TenantId = flexEntity.Get<string>("TenantId");
                settings.AssetId = flexEntity.Get<int>("AssetId");
                settings.LastTemplateName = flexEntity.Get<string>("LastTemplateName");
                var templates = flexEntity.Get<string>("MessageTemplateSettings");
                if (!string.IsNullOrEmpty(templates))
                    settings.MessageTemplateSettings = (List<FlexTemplateSettings>)templatesSerializer.Deserialize(new StringReader(templates));
            }
            return settings;
        }

        private static Schema GetSchema()
        {
            var schema = Schema.Lookup(schemaId);
            if (schema == null)
            {
                var schemaBuilder = new SchemaBuilder(schemaId);
                schemaBuilder.SetSchemaName("Flex_Settings");
                schemaBuilder.AddSimpleField("TenantId", typeof(string));
                schemaBuilder.AddSimpleField("AssetId", typeof(int));
                schemaBuilder.AddSimpleField("LastTemplateName", typeof(string));
                schemaBuilder.AddSimpleField("MessageTemplateSettings", typeof(string));
                schema = schemaBuilder.Finish();
            }
            return schema;
        }
    }
}
