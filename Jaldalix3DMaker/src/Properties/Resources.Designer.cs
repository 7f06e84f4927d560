using System.Globalization;
using System.Resources;

namespace Jaldalix._3DMaker.Properties
{
    /// <summary>
    /// Typed access to the texts of Resources.resx, looked up for the current UI culture.
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                return _resourceManager ??
                       (_resourceManager = new ResourceManager("Jaldalix._3DMaker.Properties.Resources", typeof (Resources).Assembly));
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string ApplicationName { get { return ResourceManager.GetString("ApplicationName", Culture); } }
        internal static string ApplicationStatus { get { return ResourceManager.GetString("ApplicationStatus", Culture); } }
        internal static string CanNotAddPhotoMessage { get { return ResourceManager.GetString("CanNotAddPhotoMessage", Culture); } }
        internal static string CanNotDeletePhotoFileMessage { get { return ResourceManager.GetString("CanNotDeletePhotoFileMessage", Culture); } }
        internal static string ChangeActiveFrameMessage { get { return ResourceManager.GetString("ChangeActiveFrameMessage", Culture); } }
        internal static string ClearExportFolderMessage { get { return ResourceManager.GetString("ClearExportFolderMessage", Culture); } }
        internal static string ClearingExportFolderErrorMessage { get { return ResourceManager.GetString("ClearingExportFolderErrorMessage", Culture); } }
        internal static string ClearingFolderCompletedMessage { get { return ResourceManager.GetString("ClearingFolderCompletedMessage", Culture); } }
        internal static string CommandIsDoneMessage { get { return ResourceManager.GetString("CommandIsDoneMessage", Culture); } }
        internal static string CommandIsRunMessage { get { return ResourceManager.GetString("CommandIsRunMessage", Culture); } }
        internal static string CopyingPhotoErrorMessage { get { return ResourceManager.GetString("CopyingPhotoErrorMessage", Culture); } }
        internal static string CopyingPhotosErrorMessage { get { return ResourceManager.GetString("CopyingPhotosErrorMessage", Culture); } }
        internal static string CopyingPhotosMessage { get { return ResourceManager.GetString("CopyingPhotosMessage", Culture); } }
        internal static string CropRectInfo { get { return ResourceManager.GetString("CropRectInfo", Culture); } }
        internal static string DefaultSettingsLoadedMessage { get { return ResourceManager.GetString("DefaultSettingsLoadedMessage", Culture); } }
        internal static string DefaultWorkingDirectoryName { get { return ResourceManager.GetString("DefaultWorkingDirectoryName", Culture); } }
        internal static string DeletingPhotosCompletedMessage { get { return ResourceManager.GetString("DeletingPhotosCompletedMessage", Culture); } }
        internal static string DeletingPhotosErrorMessage { get { return ResourceManager.GetString("DeletingPhotosErrorMessage", Culture); } }
        internal static string DeviceNotFoundMessage { get { return ResourceManager.GetString("DeviceNotFoundMessage", Culture); } }
        internal static string DevicesFoundMessage { get { return ResourceManager.GetString("DevicesFoundMessage", Culture); } }
        internal static string DigitsAndLettersOnlyValidationMessage { get { return ResourceManager.GetString("DigitsAndLettersOnlyValidationMessage", Culture); } }
        internal static string ExportingPhotosCompletedMessage { get { return ResourceManager.GetString("ExportingPhotosCompletedMessage", Culture); } }
        internal static string ExportingPhotosErrorMessage { get { return ResourceManager.GetString("ExportingPhotosErrorMessage", Culture); } }
        internal static string ExportingPhotosMessage { get { return ResourceManager.GetString("ExportingPhotosMessage", Culture); } }
        internal static string ImageFilesFilter { get { return ResourceManager.GetString("ImageFilesFilter", Culture); } }
        internal static string LoadingPhotoErrorMessage { get { return ResourceManager.GetString("LoadingPhotoErrorMessage", Culture); } }
        internal static string LoadingPhotosErrorMessage { get { return ResourceManager.GetString("LoadingPhotosErrorMessage", Culture); } }
        internal static string LoadingPhotosMessage { get { return ResourceManager.GetString("LoadingPhotosMessage", Culture); } }
        internal static string LoadingProjectCompleteMessage { get { return ResourceManager.GetString("LoadingProjectCompleteMessage", Culture); } }
        internal static string LoadingProjectErrorMessage { get { return ResourceManager.GetString("LoadingProjectErrorMessage", Culture); } }
        internal static string NeedCodecMessage { get { return ResourceManager.GetString("NeedCodecMessage", Culture); } }
        internal static string NoNameProjectName { get { return ResourceManager.GetString("NoNameProjectName", Culture); } }
        internal static string NotReady { get { return ResourceManager.GetString("NotReady", Culture); } }
        internal static string OperationMustBeFinished { get { return ResourceManager.GetString("OperationMustBeFinished", Culture); } }
        internal static string PhotosProcessingCompletedMessage { get { return ResourceManager.GetString("PhotosProcessingCompletedMessage", Culture); } }
        internal static string PhotosProcessingErrorMessage { get { return ResourceManager.GetString("PhotosProcessingErrorMessage", Culture); } }
        internal static string PhotosProcessingMessage { get { return ResourceManager.GetString("PhotosProcessingMessage", Culture); } }
        internal static string PhotosWasChangedMessage { get { return ResourceManager.GetString("PhotosWasChangedMessage", Culture); } }
        internal static string PreviewNotAvailableMessage { get { return ResourceManager.GetString("PreviewNotAvailableMessage", Culture); } }
        internal static string ProgramIsDoneMessage { get { return ResourceManager.GetString("ProgramIsDoneMessage", Culture); } }
        internal static string ProgramIsRunMessage { get { return ResourceManager.GetString("ProgramIsRunMessage", Culture); } }
        internal static string ProjectLoadingMessage { get { return ResourceManager.GetString("ProjectLoadingMessage", Culture); } }
        internal static string Ready { get { return ResourceManager.GetString("Ready", Culture); } }
        internal static string RestoringAllChangesCompletedMessage { get { return ResourceManager.GetString("RestoringAllChangesCompletedMessage", Culture); } }
        internal static string RestoringAllChangesMessage { get { return ResourceManager.GetString("RestoringAllChangesMessage", Culture); } }
        internal static string SavingAllChangesCompleted { get { return ResourceManager.GetString("SavingAllChangesCompleted", Culture); } }
        internal static string SavingAllChangesErrorMessage { get { return ResourceManager.GetString("SavingAllChangesErrorMessage", Culture); } }
        internal static string SavingAllChangesMessage { get { return ResourceManager.GetString("SavingAllChangesMessage", Culture); } }
        internal static string ScriptBuilt { get { return ResourceManager.GetString("ScriptBuilt", Culture); } }
        internal static string SearchingCompatibleDevicesMessage { get { return ResourceManager.GetString("SearchingCompatibleDevicesMessage", Culture); } }
        internal static string SelectWorkingFolder { get { return ResourceManager.GetString("SelectWorkingFolder", Culture); } }
        internal static string SettingsLoadedMessage { get { return ResourceManager.GetString("SettingsLoadedMessage", Culture); } }
        internal static string UpdateAllPhotosCompleted { get { return ResourceManager.GetString("UpdateAllPhotosCompleted", Culture); } }
        internal static string UpdatingAllPhotosErrorMessage { get { return ResourceManager.GetString("UpdatingAllPhotosErrorMessage", Culture); } }
        internal static string UpdatingAllPhotosMessage { get { return ResourceManager.GetString("UpdatingAllPhotosMessage", Culture); } }
        internal static string WatermarkRectInfo { get { return ResourceManager.GetString("WatermarkRectInfo", Culture); } }
        internal static string WelcomeTextMessage { get { return ResourceManager.GetString("WelcomeTextMessage", Culture); } }
        internal static string WrongConfigurationMessage { get { return ResourceManager.GetString("WrongConfigurationMessage", Culture); } }
        internal static string WrongNumberOfExportedImagesMessage { get { return ResourceManager.GetString("WrongNumberOfExportedImagesMessage", Culture); } }
        internal static string CameraDisposingErrorMessage { get { return ResourceManager.GetString("CameraDisposingErrorMessage", Culture); } }
        internal static string CameraErrorMessage { get { return ResourceManager.GetString("CameraErrorMessage", Culture); } }
        internal static string ProjectExistsMessage { get { return ResourceManager.GetString("ProjectExistsMessage", Culture); } }
        internal static string ProjectFilesFilter { get { return ResourceManager.GetString("ProjectFilesFilter", Culture); } }
        internal static string ScriptBuildingErrorMessage { get { return ResourceManager.GetString("ScriptBuildingErrorMessage", Culture); } }
    }
}
