namespace Branevan.Localization
{
    /// <summary>
    /// Keys of the string resources (Localization/Strings.xaml). Each constant holds its own name,
    /// so Branevan also reads as the product name.
    /// </summary>
    public static class LocalMessages
    {
        public const string About = "About";
        public const string AutoSigningIn = "AutoSigningIn";
        public const string Branevan = "Branevan";
        public const string Browse = "Browse";
        public const string Cancel = "Cancel";
        public const string CheckingUpdate = "CheckingUpdate";
        public const string CheckingUpdater = "CheckingUpdater";
        public const string CouldNotDecrypt = "CouldNotDecrypt";
        public const string CouldNotDecryptFour = "CouldNotDecryptFour";
        public const string CouldNotDecryptOne = "CouldNotDecryptOne";
        public const string CouldNotDecryptThree = "CouldNotDecryptThree";
        public const string CouldNotDecryptTwo = "CouldNotDecryptTwo";
        public const string CreateAnAccount = "CreateAnAccount";
        public const string CreatingUserAccount = "CreatingUserAccount";
        public const string DecryptTitle = "DecryptTitle";
        public const string DecryptTitleFour = "DecryptTitleFour";
        public const string DecryptTitleOne = "DecryptTitleOne";
        public const string DecryptTitleThree = "DecryptTitleThree";
        public const string DecryptTitleTwo = "DecryptTitleTwo";
        public const string Decryption = "Decryption";
        public const string DeleteAfter = "DeleteAfter";
        public const string DeleteFilesConfirm = "DeleteFilesConfirm";
        public const string DeleteFilesTitle = "DeleteFilesTitle";
        public const string DeviceOnline = "DeviceOnline";
        public const string Devices = "Devices";
        public const string DevicesFourOnline = "DevicesFourOnline";
        public const string DevicesOnline = "DevicesOnline";
        public const string DevicesThreeOnline = "DevicesThreeOnline";
        public const string DevicesTwoOnline = "DevicesTwoOnline";
        public const string DirectoryNotFound = "DirectoryNotFound";
        public const string DirectoryNotFoundTitle = "DirectoryNotFoundTitle";
        public const string Done = "Done";
        public const string DoneBut = "DoneBut";
        public const string DownloadBranevanMobile = "DownloadBranevanMobile";
        public const string DownloadingUpdate = "DownloadingUpdate";
        public const string DownloadingUpdater = "DownloadingUpdater";
        public const string EncryptTitle = "EncryptTitle";
        public const string EncryptTitleFour = "EncryptTitleFour";
        public const string EncryptTitleOne = "EncryptTitleOne";
        public const string EncryptTitleThree = "EncryptTitleThree";
        public const string EncryptTitleTwo = "EncryptTitleTwo";
        public const string Encryption = "Encryption";
        public const string Error = "Error";
        public const string ExitConfirm = "ExitConfirm";
        public const string ExitTitle = "ExitTitle";
        public const string FromDevice = "FromDevice";
        public const string Gallery = "Gallery";
        public const string Home = "Home";
        public const string InstallBranevanMobile = "InstallBranevanMobile";
        public const string LastTransferredFiles = "LastTransferredFiles";
        public const string LogOut = "LogOut";
        public const string NewFileName = "NewFileName";
        public const string NewFolder = "NewFolder";
        public const string NewFolderName = "NewFolderName";
        public const string NewPhoto = "NewPhoto";
        public const string NewPhotos = "NewPhotos";
        public const string NoConnection = "NoConnection";
        public const string NoMobileDeviceFound = "NoMobileDeviceFound";
        public const string NoPhotos = "NoPhotos";
        public const string NoPhotosInDirectory = "NoPhotosInDirectory";
        public const string NoPhotosInSelection = "NoPhotosInSelection";
        public const string Offline = "Offline";
        public const string Online = "Online";
        public const string PasswordIsEmpty = "PasswordIsEmpty";
        public const string PasswordIsEmptyTitle = "PasswordIsEmptyTitle";
        public const string PasswordIsSet = "PasswordIsSet";
        public const string PasswordNotSet = "PasswordNotSet";
        public const string PasswordsDoNotMatch = "PasswordsDoNotMatch";
        public const string PasswordsDoNotMatchTitle = "PasswordsDoNotMatchTitle";
        public const string Pause = "Pause";
        public const string PleaseRestart = "PleaseRestart";
        public const string PleaseRestartToUpdate = "PleaseRestartToUpdate";
        public const string Receiving = "Receiving";
        public const string RenameFile = "RenameFile";
        public const string RenameFolder = "RenameFolder";
        public const string SearchPlaceholder = "SearchPlaceholder";
        public const string SelectDestinationFolderForDecryption = "SelectDestinationFolderForDecryption";
        public const string SelectDestinationFolderForEncryption = "SelectDestinationFolderForEncryption";
        public const string Settings = "Settings";
        public const string SigningIn = "SigningIn";
        public const string Slideshow = "Slideshow";
        public const string SomeOfTheFilesWereNotDecrypted = "SomeOfTheFilesWereNotDecrypted";
        public const string Support = "Support";
        public const string UpdateIncorrect = "UpdateIncorrect";
        public const string UpdaterIncorrect = "UpdaterIncorrect";
        public const string UserAlreadyExists = "UserAlreadyExists";
        public const string UserAlreadyExistsTitle = "UserAlreadyExistsTitle";
        public const string UserNotFound = "UserNotFound";
        public const string UserNotFoundTitle = "UserNotFoundTitle";
        public const string WeSentYouEmail = "WeSentYouEmail";
        public const string YourDevices = "YourDevices";
        public const string YourFilesWereDecrypted = "YourFilesWereDecrypted";
        public const string YourFilesWereEncrypted = "YourFilesWereEncrypted";
    }
}
