/*
 * Stores a communication profile in Revit extensible storage attached to a 3D view: a view unique
 * id, tenant id, asset id and lists of sheet and schedule unique ids. The static constructor finds
 * or builds the schema. Save and Load then map the properties to and from an entity of that schema
 * by field name. Load returns an empty profile when the view holds no valid entity.
 */
using Autodesk.Revit.DB.ExtensibleStorage;
using Serilog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Flex.Desktop.Addin.ViewModels
{
    public class FlexCommunicationProfile
    {
        private IList<string> sheetUniqueIds = new List<string>();
        private IList<string> scheduleUniqueIds = new List<string>();
        /// <summary>
        /// Revit identifies the schema by this GUID, so entities already saved in models are found
        /// again only through the same value.
        /// </summary>
        private static Guid _schemaId = new Guid("0646DAB4-B374-466C-B072-C8DF20EA54DD");
        private static Schema schema;


        /// <summary>
        /// Runs before the type is first used, so Save and Load see an assigned schema.
        /// </summary>
        static FlexCommunicationProfile()
        {
            schema = GetSchema();
        }

        
        /// <summary>
        /// The Unique Id for the XYX View 3d
        /// </summary>
        public string CommunicationViewUniqueId { get; set; }

        /// <summary>
        /// A list of the Unique 2d Sheets used for communication
        /// </summary>
        public IList<string> SheetUniqueIds { get => sheetUniqueIds;
            set => sheetUniqueIds = value; }

        public IList<string> ScheduleUniqueIds => scheduleUniqueIds;
        
        /// <summary>
        /// Excluded from XML serialization, but Save and Load still write and read it through
        /// extensible storage.
        /// </summary>
        [XmlIgnore]
        public string TenantId
        {
            get; set;
        }

        [XmlIgnore]
        public int AssetId
        {
            get; set;
        }

        public FlexCommunicationProfile()
        {
        }

        private static Schema GetSchema()
        {
            // Lookup finds a schema with this GUID already registered in the session, so it is not
            // built a second time.
            Schema schema = Schema.Lookup(_schemaId);
            if (schema == null)
            {
                var schemaBuilder = new SchemaBuilder(_schemaId);
                schemaBuilder.SetSchemaName("Flex_Communication_Profile");
                schemaBuilder.AddSimpleField("CommunicationViewUniqueId", typeof(string));
                schemaBuilder.AddSimpleField("TenantId", typeof(string));
                schemaBuilder.AddSimpleField("AssetId", typeof(int));
                schemaBuilder.AddArrayField("ScheduleUniqueIds", typeof(string));
                schemaBuilder.AddArrayField("SheetUniqueIds", typeof(string));
                schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                // Any add-in may read the entity, but only one whose vendor id matches may write
                // it.
                schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
                schemaBuilder.SetVendorId("net.xbim.flex");
                schema = schemaBuilder.Finish();
            }
            return schema;
        }

        public void Save(Autodesk.Revit.DB.View3D flexView3d)
        {
            // GetEntity returns an invalid entity when the view holds none of this schema, so a
            // fresh Entity is created instead.
            var flexEntity = flexView3d.GetEntity(schema);
            if (!flexEntity.IsValid())
                flexEntity = new Entity(schema);

            flexEntity.Set<string>(schema.GetField("CommunicationViewUniqueId"), this.CommunicationViewUniqueId);
            flexEntity.Set<string>(schema.GetField("TenantId"), this.TenantId);
            flexEntity.Set<int>(schema.GetField("AssetId"), this.AssetId);
            flexEntity.Set<IList<string>>(schema.GetField("SheetUniqueIds"), this.SheetUniqueIds);
            flexEntity.Set<IList<string>>(schema.GetField("ScheduleUniqueIds"), this.ScheduleUniqueIds);

            // SetEntity modifies the document, so callers must hold an open transaction.
            flexView3d.SetEntity(flexEntity);
        }

        public static FlexCommunicationProfile Load(Autodesk.Revit.DB.View3D flexView3d)
        {
            var flexEntity = flexView3d.GetEntity(schema);
            var profile = new FlexCommunicationProfile();

            if (flexEntity.IsValid())
            {
                profile.CommunicationViewUniqueId = flexEntity.Get<string>("CommunicationViewUniqueId");
                profile.TenantId = flexEntity.Get<string>("TenantId");
                profile.AssetId = flexEntity.Get<int>("AssetId");
                // Replaces the backing lists with the ones read from storage rather than filling
                // the existing lists.
                profile.sheetUniqueIds = flexEntity.Get<IList<string>>("SheetUniqueIds");
                profile.scheduleUniqueIds = flexEntity.Get<IList<string>>("ScheduleUniqueIds");
            }

            return profile;
        }
    }
}
