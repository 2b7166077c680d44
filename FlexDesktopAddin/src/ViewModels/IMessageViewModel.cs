/*
 * Contract of the message view model shared across the add-in. It covers the active document;
 * project details such as address, building name, place and coordinates; sign-in and tenant state;
 * the template, sheets and schedules chosen for a message; and thumbnails and progress display. It
 * raises property-change notifications and two events for template-view and active-document
 * changes. Clone, PurgeDeletedViews and RestoreSheetsAndSchedules are its only operations.
 */
using Autodesk.Revit.DB;
using Flex.Desktop.Addin.ExternalEvents;
using Flex.Desktop.Addin.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;

namespace Flex.Desktop.Addin.ViewModels
{
    public interface IMessageViewModel
    {
        /// <summary>
        /// The sender type is the concrete MessageViewModel, not this interface.
        /// </summary>
        event Action<MessageViewModel, TemplateViewChangingEventArgs> TemplateViewChanging;
        event Action<object, ActiveDocumentChangedEventArgs> ActiveDocumentChanging;
        event PropertyChangingEventHandler PropertyChanging;
        event PropertyChangedEventHandler PropertyChanged;

        Document ActiveDocument { get; }
        string Address { get; set; }
        ObservableSortedDictionary<string, FlexViewMetaData> AllSchedulesDictionary { get; }
        ObservableSortedDictionary<string, FlexViewMetaData> AllSheetsDictionary { get; }
        int AssetId { get; }
        string BuildingName { get; set; }
        FlexExternalCommand Command { get; set; }
        int ConversationId { get; }
        string Email { get; set; }
        List<FlexViewMetaData> ExportSheets { get; }
        bool IsLoggedIn { get; }
        /// <summary>
        /// Latitude and Longitude hold degrees; ProjectUpdater converts site radians before setting
        /// them.
        /// </summary>
        double Latitude { get; set; }
        double Longitude { get; set; }
        int MessageId { get; }
        int ModelId { get; }
        string PlaceName { get; set; }
        /// <summary>
        /// Progress maximum and value are read-only here; only the progress message and visibility
        /// can be set through this interface.
        /// </summary>
        double ProgressMax { get; }
        string ProgressMessage { get; set; }
        double ProgressValue { get; }
        Visibility ProgressVisibility { get; set; }
        System.Windows.Threading.Dispatcher RevitDispatcher { get; set; }
        KeyValuePair<string, FlexViewMetaData> SelectedSchedule { get; set; }
        ObservableSortedDictionary<string, FlexViewMetaData> SelectedSchedulesMetaData { get; }
        KeyValuePair<string, FlexViewMetaData> SelectedSheet { get; set; }
        ObservableSortedDictionary<string, FlexViewMetaData> SelectedSheetsMetaData { get; }
        string SignInStatus { get; set; }
        string Subject { get; }
        FlexViewMetaData TemplateView { get; set; }
        KeyValuePair<string, FlexViewMetaData> TemplateViewKeyValue { get; set; }
        ObservableSortedDictionary<string, FlexViewMetaData> TemplateViews { get; }
        Guid TenantId { get; }
        string TenantIdentifier { get; set; }
        string TenantName { get; set; }
        string UserName { get; set; }
        System.Collections.ObjectModel.ObservableCollection<FlexThumbnail> View2DThumbnails { get; }
        FlexThumbnail View3DThumbnail { get; }

        /// <summary>
        /// Returns the concrete class, so a copy also exposes members outside this interface, such
        /// as SetPlaceName and AllViews, which the updaters use.
        /// </summary>
        MessageViewModel Clone();
        void PurgeDeletedViews(Document doc);
        void RestoreSheetsAndSchedules(View3D view3d);

    }
}
