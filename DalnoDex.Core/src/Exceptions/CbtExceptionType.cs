/*
 * Numbers every engine error kind with explicit codes: 1 to 4 for sound device failures and 923 to
 * 959 for everything else, with no gaps inside either range.
 */
namespace DalnoDex.Core.Exceptions
{
    /// <summary>
    /// 制御エンジンで発生した例外の種類を示します。                
    /// </summary>
    public enum CbtExceptionType
    {
        /// <summary>
        /// Device codes pair up, the first of each pair at startup and the second after it:
        /// playback uses 1 and 2, recording 3 and 4.
        /// </summary>
        NotRecognizeSoundPlayDeviceOnStarting = 1,  //音声再生デバイス(デフォルト)を認識できません:起動時 
        NotRecognizeSoundPlayDeviceOnPlaying = 2,  //音声再生デバイス(デフォルト)を認識できません:起動後 
        NotRecognizeSoundRecordingDeviceOnStarting = 3,  //音声録音デバイス(デフォルト)を認識できません:起動時 
        NotRecognizeSoundRecordingDeviceOnPlaying = 4,  //音声録音デバイス(デフォルト)を認識できません:起動後
        CantReadDataSetting = 923,
        CantReadDataParted = 924,
        CantCreateDirectory = 925,
        CantFetchPath = 926,
        CantDownloadFile = 927,
        CantDecryptFile = 928,
        CantWriteUserData = 929,
        CantReadUserData = 930,
        /// <summary>
        /// LocalUserUserIndex.Add wraps every failure in this type, including an unknown
        /// UserIndexType.
        /// </summary>
        CantUpdateUserIndex = 931,
        CantUpdateUserList = 932,
        CantReadDataIndex = 933,
        InvalidPartIndex = 934,
        CantLogout = 935,
        InvalidDataPartHash = 936,
        InvalidAnswerType = 937,
        InvalidStatusInUpload = 938,
        InvalidStatusInUploadSound = 939,
        InvalidStatusInRegistration = 940,
        CantUpload = 941,
        Suspend = 942,
        SoundData = 943,
        InvalidStatusInReservationReset = 944,
        InvalidGetResult = 945,
        DisconnectTabletError = 946,
        InvalidRequest = 947,
        InvalidStatus = 948,
        InvalidResponse = 949,
        InvalidStatusInCheckUpload = 950,
        InvalidTimeSync = 951,
        FinishCertificate = 952,
        UserReport = 953,
        SummaryReport = 954,
        // BeltaLorScenario sends the candidate back to the menu for every type up to OFFLINE_DATA_FORMAT_ERROR and for QUICK_EXIT; the others after it leave the main loop.
        OFFLINE_DATA_FORMAT_ERROR = 955,
        /// <summary>
        /// Codes are explicit, so a new member needs an unused number of its own; its position in
        /// the list does not set its value.
        /// </summary>
        QUICK_EXIT = 956,       //開始直後に終了した
        InternalError = 957,    //試験を継続できない
        UnableToStartToTakeExam = 958,
        UnableToContinueToTakeExam = 959,
    }
}
