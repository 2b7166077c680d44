/*
 * Revit dynamic updater that copies project details into the shared MessageViewModel whenever a
 * ProjectInfo or ProjectLocation element is modified. It pushes place name, address, building
 * name, and site latitude and longitude. Its id combines the add-in id with a fixed GUID, so every
 * instance reports the same id.
 */
using Autodesk.Revit.DB;
using Flex.Desktop.Addin.ViewModels;
using System;

namespace Flex.Desktop.Addin.Applications
{
    public class ProjectUpdater : IUpdater
    {
        static AddInId m_appId;
        private readonly MessageViewModel mvvm;
        /// <summary>
        /// Static, so each construction overwrites it with the same value; GetUpdaterId returns it
        /// for both registration and unregistration.
        /// </summary>
        static UpdaterId m_updaterId;


        // constructor takes the AddInId for the add-in associated with this updater
        public ProjectUpdater(AddInId activeAddInId, MessageViewModel mvvm)
        {
            m_appId = activeAddInId;
            this.mvvm = mvvm;

            // ***Must be unique and never changed for the entire life of the updater
            var guid = new Guid("73ABF539C8334EA48BBA052E5AEDB1B4");

            // make an updater Id using this add-in's id and a new Guid.
            m_updaterId = new UpdaterId(m_appId, guid);
        }

        public void Execute(Autodesk.Revit.DB.UpdaterData data)
        {
            var doc = data.GetDocument();

            var modifiedIds = data.GetModifiedElementIds();

            foreach (ElementId id in modifiedIds)
            {
                Element e = doc.GetElement(id);
                // Each matching modified element repeats the full refresh, and every value is read
                // from the document rather than from the element itself.
                if (e is ProjectInfo || e is ProjectLocation)
                {
                    mvvm.SetPlaceName(doc.SiteLocation?.PlaceName);
                    mvvm.SetAddress(doc.ProjectInformation.Address);
                    mvvm.SetBuildingName(doc.ProjectInformation.Name);

                    // SiteLocation stores radians, and multiplying by 180/π gives degrees; for
                    // example, 0.7854 rad becomes about 45.0.
                    mvvm.Latitude = doc.SiteLocation.Latitude * 180 / Math.PI;
                    mvvm.Longitude = doc.SiteLocation.Longitude * 180 / Math.PI;

                }
            }
        }

        public string GetAdditionalInformation()
        {
            return "Monitors changes to Project Information";
        }

        public ChangePriority GetChangePriority()
        {
            return ChangePriority.Views;
        }

        public UpdaterId GetUpdaterId()
        {
            return m_updaterId;
        }

        public string GetUpdaterName()
        {
            return "Project Monitor";
        }
    }
}
