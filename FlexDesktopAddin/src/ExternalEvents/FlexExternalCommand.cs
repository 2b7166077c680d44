/*
 * Named operations for the add-in's external-event handling; the message view model's Command
 * property holds one of them. None is value 0, the default for an unset field.
 */
namespace Flex.Desktop.Addin.ExternalEvents
{
    public enum FlexExternalCommand
    {
        None,
        Show3dView,
        SignInOut,
        DuplicateTemplate,
        PreviewMessage,
        EditSchedules,
        EditSheets,
        ShowSheet,
        SaveCommunicationProfile,
        CreateMessage,
        EditBuildingName,
        UploadSheet,
        ExportIfcModel,
        EditBuildingAddress,
        ShowSchedule, 
        UploadModel,
        Finalise,
        CreateMessageAuthenticated,
        RenameTemplate,
        DeleteTemplate,
        RestoreSettings,
        GettingStarted,
        CalculateViewSize,
        CheckLatestVersion
    }
}
