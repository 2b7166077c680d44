/*
 * Revit dynamic updater that keeps the shared MessageViewModel's view list in step with the model.
 * Added views are wrapped in FlexViewMetaData and appended, deleted ids are removed, and modified
 * views are re-read and passed to Update. Its id comes from the add-in id plus a fixed GUID held
 * in a static field, so each instance reports the same id.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Flex.Desktop.Addin.Commands;
using Flex.Desktop.Addin.Utilities;
using Flex.Desktop.Addin.ViewModels;
using System;
using System.Collections.Generic;

namespace Flex.Desktop.Addin.Applications
{
    internal class ViewUpdater : IUpdater
    {
        static AddInId m_appId;
        private readonly MessageViewModel mvvm;
        static UpdaterId m_updaterId;


        // constructor takes the AddInId for the add-in associated with this updater
        public ViewUpdater(AddInId activeAddInId, MessageViewModel mvvm)
        {
            m_appId = activeAddInId;
            this.mvvm = mvvm;

            // ***Must be unique and never changed for the entire life of the updater
            var guid = new Guid("640EBF0D-AA9D-4B68-BB23-8FF0F53C3A92");

            // make an updater Id using this add-in's id and a new Guid.
            m_updaterId = new UpdaterId(m_appId, guid);
        }

        public void Execute(Autodesk.Revit.DB.UpdaterData data)
        {
            var doc = data.GetDocument();

            var addedIds = data.GetAddedElementIds();

            foreach (ElementId id in addedIds)
            {
                View view = doc.GetElement(id) as View;
                // The cast yields null for added elements that are not views, and those are
                // skipped.
                if (view != null)
                {
                    var metaData = new FlexViewMetaData(view);
                    mvvm.AllViews.Add(metaData);

                    // Only the first 3D view seen while no content 3D view is set becomes the
                    // content view; later 3D views are only listed.
                    if (mvvm.ContentView3d == null && view is View3D)
                    {
                        mvvm.ContentView3d = metaData;
                    }

                }
            }

            var deletedIds = data.GetDeletedElementIds();

            foreach (var elementId in deletedIds)
            {
                // Deleted elements can no longer be looked up in the document, so removal goes by
                // ElementId alone.
                mvvm.AllViews.Remove(elementId);
            }

            var modifiedIds = data.GetModifiedElementIds();

            foreach (ElementId id in modifiedIds)
            {
                
                // With the trigger registered in FlexApplication, modified ids are views whose
                // name parameter changed, and fresh metadata carries the new name.
                View view = doc.GetElement(id) as View;

                if (view != null)
                {

                    mvvm.Update(new FlexViewMetaData(view));
                }
            }
        }

      
        

        public string GetAdditionalInformation()
        {
            return "Monitors deletion and addition of views";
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
            return "View Monitor";
        }
    }
}
