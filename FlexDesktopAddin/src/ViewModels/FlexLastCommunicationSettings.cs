/*
 * Persists the unique id of the last view used for communication in extensible storage on the
 * project information element. The static constructor finds or registers the schema. GetSettings
 * reads the stored value into a new object, and Save writes it back. A model with no stored entity
 * yields settings whose HasViewId is false.
 */
namespace Flex.Desktop.Addin.ViewModels
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.ExtensibleStorage;
    using System;

    public class FlexLastCommunicationSettings
    {
        private static Guid schemaId = new Guid("9EFBEB3F-2BF2-474C-9CB5-A02D6ACF4337");
        private static Autodesk.Revit.DB.ExtensibleStorage.Schema schema;

        /// <summary>
        /// The Unique Id for the XYX View 3d
        /// </summary>
        public string LastCommunicationViewUniqueId { get; set; }

        /// <summary>
        /// returns true if the unique view id is filled
        /// </summary>
        public bool HasViewId
        {
            get
            {
                // Whitespace-only ids count as missing, so "  " gives false just as null does.
                return !string.IsNullOrWhiteSpace(LastCommunicationViewUniqueId);
            }
        }

        /// <summary>
        /// Static function to get a FlexLastCommunicationSettings object from the passed in document
        /// </summary>
        /// <param name="doc"></param>
        /// <returns>FlexLastCommunicationSettings loaded from the given document</returns>
        public static FlexLastCommunicationSettings GetSettings(Autodesk.Revit.DB.Document doc)
        {
            // A document has a single ProjectInformation element, so one value is kept per model.
            var flexEntity = doc.ProjectInformation.GetEntity(schema);
            var settings = new FlexLastCommunicationSettings();

            if (flexEntity.IsValid())
            {
                settings.LastCommunicationViewUniqueId = flexEntity.Get<string>("LastCommunicationViewUniqueId");
            }

            return settings;
        }
        static FlexLastCommunicationSettings()
        {
            // Static field initializers run before this body, so schemaId already holds this value
            // here.
            schemaId = new Guid("9EFBEB3F-2BF2-474C-9CB5-A02D6ACF4337");
            schema = Autodesk.Revit.DB.ExtensibleStorage.Schema.Lookup(schemaId);
            if (schema == null)
            {
                var schemaBuilder = new SchemaBuilder(schemaId);
                schemaBuilder.SetSchemaName("Flex_Last_Communication_Settings");
                schemaBuilder.AddSimpleField("LastCommunicationViewUniqueId", typeof(string));
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                // Reading is open to any add-in, but writing is limited to the one with the
                // matching vendor id.
                schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
                schemaBuilder.SetVendorId("net.xbim.flex");
                schema = schemaBuilder.Finish();
            }
        }

        public void Save(Autodesk.Revit.DB.ProjectInfo projInfo)
        {
            // An invalid entity means nothing has been stored yet, so a new one is created before
            // the field is set.
            var flexEntity = projInfo.GetEntity(schema);
            if (!flexEntity.IsValid())
                flexEntity = new Entity(schema);

            Autodesk.Revit.DB.ExtensibleStorage.Field field = schema.GetField("LastCommunicationViewUniqueId");
            flexEntity.Set<string>(field, this.LastCommunicationViewUniqueId);

            // SetEntity modifies the model and needs an open transaction, like any Revit document
            // change.
            projInfo.SetEntity(flexEntity);
        }
    }
}
