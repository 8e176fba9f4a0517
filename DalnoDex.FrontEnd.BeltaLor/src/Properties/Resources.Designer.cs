namespace DalnoDex.FrontEnd.BeltaLor.Properties {
    /// <summary>
    ///   ローカライズされた文字列などを検索するための、厳密に型指定されたリソース クラスです。
    /// </summary>
    // このクラスは StronglyTypedResourceBuilder クラスが ResGen
    // または Visual Studio のようなツールを使用して自動生成されました。
    // メンバーを追加または削除するには、.ResX ファイルを編集して、/str オプションと共に
    // ResGen を実行し直すか、または VS プロジェクトをビルドし直します。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   このクラスで使用されているキャッシュされた ResourceManager インスタンスを返します。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DalnoDex.FrontEnd.BeltaLor.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   このリソース クラスを使用して、すべての厳密に型指定されたリソース検索に対し、
        ///   現在のスレッドの CurrentUICulture プロパティをオーバーライドします。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string App {
            get {
                return ResourceManager.GetString("App", resourceCulture);
            }
        }
        
        public static string App_DuplicateStartup {
            get {
                return ResourceManager.GetString("App_DuplicateStartup", resourceCulture);
            }
        }
        
        public static string App_FinishDialog_Message {
            get {
                return ResourceManager.GetString("App_FinishDialog_Message", resourceCulture);
            }
        }
        
        public static string App_ForceFinishDialog_Message {
            get {
                return ResourceManager.GetString("App_ForceFinishDialog_Message", resourceCulture);
            }
        }
        
        public static string App_UnhandledExceptionHeadsetMessage {
            get {
                return ResourceManager.GetString("App_UnhandledExceptionHeadsetMessage", resourceCulture);
            }
        }
        
        public static string App_UnhandledExceptionMessage {
            get {
                return ResourceManager.GetString("App_UnhandledExceptionMessage", resourceCulture);
            }
        }
        
        public static string CheckApplicationVersion_RequireUpdate_Message {
            get {
                return ResourceManager.GetString("CheckApplicationVersion_RequireUpdate_Message", resourceCulture);
            }
        }
        
        public static string CheckApplicationVersion_RequireUpdate_Title {
            get {
                return ResourceManager.GetString("CheckApplicationVersion_RequireUpdate_Title", resourceCulture);
            }
        }
        
        public static string ClientCheckView {
            get {
                return ResourceManager.GetString("ClientCheckView", resourceCulture);
            }
        }
        
        public static string ClientCheckView_Button_Next {
            get {
                return ResourceManager.GetString("ClientCheckView_Button_Next", resourceCulture);
            }
        }
        
        public static string ClientCheckView_Button_OK {
            get {
                return ResourceManager.GetString("ClientCheckView_Button_OK", resourceCulture);
            }
        }
        
        public static string ClientCheckView_CheckerLabel {
            get {
                return ResourceManager.GetString("ClientCheckView_CheckerLabel", resourceCulture);
            }
        }
        
        public static string ClientCheckView_Label_Checker {
            get {
                return ResourceManager.GetString("ClientCheckView_Label_Checker", resourceCulture);
            }
        }
        
        public static string ClientCheckView_Label_Header {
            get {
                return ResourceManager.GetString("ClientCheckView_Label_Header", resourceCulture);
            }
        }
        
        public static string ClientCheckView_Label_Machine {
            get {
                return ResourceManager.GetString("ClientCheckView_Label_Machine", resourceCulture);
            }
        }
        
        public static string ClientCheckView_Label_Requirement {
            get {
                return ResourceManager.GetString("ClientCheckView_Label_Requirement", resourceCulture);
            }
        }
        
        public static string ClientCheckView_Label_Result {
            get {
                return ResourceManager.GetString("ClientCheckView_Label_Result", resourceCulture);
            }
        }
        
        public static string ClientCheckView_Label_Result_NG {
            get {
                return ResourceManager.GetString("ClientCheckView_Label_Result_NG", resourceCulture);
            }
        }
        
        public static string ClientCheckView_Label_Result_OK {
            get {
                return ResourceManager.GetString("ClientCheckView_Label_Result_OK", resourceCulture);
            }
        }
        
        public static string ClientCheckView_MechineLabel {
            get {
                return ResourceManager.GetString("ClientCheckView_MechineLabel", resourceCulture);
            }
        }
        
        public static string ClientCheckView_Message_Result_Error {
            get {
                return ResourceManager.GetString("ClientCheckView_Message_Result_Error", resourceCulture);
            }
        }
        
        public static string ClientCheckView_Message_Result_Success {
            get {
                return ResourceManager.GetString("ClientCheckView_Message_Result_Success", resourceCulture);
            }
        }
        
        public static string ClientCheckView_Message_Result_Warning {
            get {
                return ResourceManager.GetString("ClientCheckView_Message_Result_Warning", resourceCulture);
            }
        }
        
        public static string ClientCheckView_Message_Result_Warning_Guide {
            get {
                return ResourceManager.GetString("ClientCheckView_Message_Result_Warning_Guide", resourceCulture);
            }
        }
        
        public static string ClientCheckView_Message_Result_Warning_Memory {
            get {
                return ResourceManager.GetString("ClientCheckView_Message_Result_Warning_Memory", resourceCulture);
            }
        }
        
        public static string ClientCheckView_Message_Result_Warning_OS {
            get {
                return ResourceManager.GetString("ClientCheckView_Message_Result_Warning_OS", resourceCulture);
            }
        }
        
        public static string ClientCheckView_NG {
            get {
                return ResourceManager.GetString("ClientCheckView_NG", resourceCulture);
            }
        }
        
        public static string ClientCheckView_OK {
            get {
                return ResourceManager.GetString("ClientCheckView_OK", resourceCulture);
            }
        }
        
        public static string ClientCheckView_RequirementLabel {
            get {
                return ResourceManager.GetString("ClientCheckView_RequirementLabel", resourceCulture);
            }
        }
        
        public static string ClientCheckView_ResultLabel {
            get {
                return ResourceManager.GetString("ClientCheckView_ResultLabel", resourceCulture);
            }
        }
        
        public static string Common {
            get {
                return ResourceManager.GetString("Common", resourceCulture);
            }
        }
        
        public static string Common_CommunicationError {
            get {
                return ResourceManager.GetString("Common_CommunicationError", resourceCulture);
            }
        }
        
        public static string Common_Confirm {
            get {
                return ResourceManager.GetString("Common_Confirm", resourceCulture);
            }
        }
        
        public static string Common_Error {
            get {
                return ResourceManager.GetString("Common_Error", resourceCulture);
            }
        }
        
        public static string Common_Warning {
            get {
                return ResourceManager.GetString("Common_Warning", resourceCulture);
            }
        }
        
        public static string ConsentView {
            get {
                return ResourceManager.GetString("ConsentView", resourceCulture);
            }
        }
        
        public static string ConsentView_Button_OK {
            get {
                return ResourceManager.GetString("ConsentView_Button_OK", resourceCulture);
            }
        }
        
        public static string DiskSizeChecker_Warning {
            get {
                return ResourceManager.GetString("DiskSizeChecker_Warning", resourceCulture);
            }
        }
        
        public static string ExamView {
            get {
                return ResourceManager.GetString("ExamView", resourceCulture);
            }
        }
        
        public static string ExamView_Label_Progress {
            get {
                return ResourceManager.GetString("ExamView_Label_Progress", resourceCulture);
            }
        }
        
        public static string Finish_CommunicationError {
            get {
                return ResourceManager.GetString("Finish_CommunicationError", resourceCulture);
            }
        }
        
        public static string Finish_TimeoutError {
            get {
                return ResourceManager.GetString("Finish_TimeoutError", resourceCulture);
            }
        }
        
        public static string LoadingView_Message_GenerateUI {
            get {
                return ResourceManager.GetString("LoadingView_Message_GenerateUI", resourceCulture);
            }
        }
        
        public static string LoadingView_Message_LoadingGroupStatement {
            get {
                return ResourceManager.GetString("LoadingView_Message_LoadingGroupStatement", resourceCulture);
            }
        }
        
        public static string LoadingView_Message_LoadingGroupStatementProgress {
            get {
                return ResourceManager.GetString("LoadingView_Message_LoadingGroupStatementProgress", resourceCulture);
            }
        }
        
        public static string LoadingView_Message_LoadingLogic {
            get {
                return ResourceManager.GetString("LoadingView_Message_LoadingLogic", resourceCulture);
            }
        }
        
        public static string LoadingView_Message_LoadingSetting {
            get {
                return ResourceManager.GetString("LoadingView_Message_LoadingSetting", resourceCulture);
            }
        }
        
        public static string LoadingView_Message_LoadingUserData {
            get {
                return ResourceManager.GetString("LoadingView_Message_LoadingUserData", resourceCulture);
            }
        }
        
        public static string LoginView {
            get {
                return ResourceManager.GetString("LoginView", resourceCulture);
            }
        }
        
        public static string LoginView_BusyDialog_Message_PleaseWait {
            get {
                return ResourceManager.GetString("LoginView_BusyDialog_Message_PleaseWait", resourceCulture);
            }
        }
        
        public static string LoginView_FailureDialog_Message {
            get {
                return ResourceManager.GetString("LoginView_FailureDialog_Message", resourceCulture);
            }
        }
        
        public static string LoginView_GroupCode {
            get {
                return ResourceManager.GetString("LoginView_GroupCode", resourceCulture);
            }
        }
        
        public static string LoginView_ID {
            get {
                return ResourceManager.GetString("LoginView_ID", resourceCulture);
            }
        }
        
        public static string LoginView_LoginButton {
            get {
                return ResourceManager.GetString("LoginView_LoginButton", resourceCulture);
            }
        }
        
        public static string LoginView_Password {
            get {
                return ResourceManager.GetString("LoginView_Password", resourceCulture);
            }
        }
        
        public static string LoginView_PleaseWait {
            get {
                return ResourceManager.GetString("LoginView_PleaseWait", resourceCulture);
            }
        }
        
        public static string LoginView_TopMessage {
            get {
                return ResourceManager.GetString("LoginView_TopMessage", resourceCulture);
            }
        }
        
        public static string MenuView {
            get {
                return ResourceManager.GetString("MenuView", resourceCulture);
            }
        }
        
        public static string MenuView_Button_Back {
            get {
                return ResourceManager.GetString("MenuView_Button_Back", resourceCulture);
            }
        }
        
        public static string MenuView_Button_UploadSounds {
            get {
                return ResourceManager.GetString("MenuView_Button_UploadSounds", resourceCulture);
            }
        }
        
        public static string MenuView_EnqueteDialog_Message {
            get {
                return ResourceManager.GetString("MenuView_EnqueteDialog_Message", resourceCulture);
            }
        }
        
        public static string MenuView_EnqueteDialog_Title {
            get {
                return ResourceManager.GetString("MenuView_EnqueteDialog_Title", resourceCulture);
            }
        }
        
        public static string MenuView_Label_AdjustMicrophone {
            get {
                return ResourceManager.GetString("MenuView_Label_AdjustMicrophone", resourceCulture);
            }
        }
        
        public static string MenuView_Label_ID {
            get {
                return ResourceManager.GetString("MenuView_Label_ID", resourceCulture);
            }
        }
        
        public static string MenuView_Label_Section1 {
            get {
                return ResourceManager.GetString("MenuView_Label_Section1", resourceCulture);
            }
        }
        
        public static string MenuView_Label_Section2 {
            get {
                return ResourceManager.GetString("MenuView_Label_Section2", resourceCulture);
            }
        }
        
        public static string MenuView_Label_UploadSounds {
            get {
                return ResourceManager.GetString("MenuView_Label_UploadSounds", resourceCulture);
            }
        }
        
        public static string MenuView_LogoutButton {
            get {
                return ResourceManager.GetString("MenuView_LogoutButton", resourceCulture);
            }
        }
        
        public static string MenuView_ResetDialog_Confirm_Message {
            get {
                return ResourceManager.GetString("MenuView_ResetDialog_Confirm_Message", resourceCulture);
            }
        }
        
        public static string MenuView_ResetDialog_Confirm_Title {
            get {
                return ResourceManager.GetString("MenuView_ResetDialog_Confirm_Title", resourceCulture);
            }
        }
        
        public static string MenuView_ResetDialog_Failure_Message {
            get {
                return ResourceManager.GetString("MenuView_ResetDialog_Failure_Message", resourceCulture);
            }
        }
        
        public static string MenuView_ResetDialog_Failure_Title {
            get {
                return ResourceManager.GetString("MenuView_ResetDialog_Failure_Title", resourceCulture);
            }
        }
        
        public static string MenuView_ResetDialog_Success_Message {
            get {
                return ResourceManager.GetString("MenuView_ResetDialog_Success_Message", resourceCulture);
            }
        }
        
        public static string MenuView_ResetDialog_Success_Title {
            get {
                return ResourceManager.GetString("MenuView_ResetDialog_Success_Title", resourceCulture);
            }
        }
        
        public static string StartupView_Message_StartupMessage {
            get {
                return ResourceManager.GetString("StartupView_Message_StartupMessage", resourceCulture);
            }
        }
        
        public static string SyncView_Label_Header {
            get {
                return ResourceManager.GetString("SyncView_Label_Header", resourceCulture);
            }
        }
        
        public static string SyncView_Message_Download {
            get {
                return ResourceManager.GetString("SyncView_Message_Download", resourceCulture);
            }
        }
        
        public static string SyncView_Message_GettingDirs {
            get {
                return ResourceManager.GetString("SyncView_Message_GettingDirs", resourceCulture);
            }
        }
        
        public static string SyncView_Message_GettingIndex {
            get {
                return ResourceManager.GetString("SyncView_Message_GettingIndex", resourceCulture);
            }
        }
        
        public static string SyncView_Message_GettingSetting {
            get {
                return ResourceManager.GetString("SyncView_Message_GettingSetting", resourceCulture);
            }
        }
        
        public static string SyncView_Message_HashCheck {
            get {
                return ResourceManager.GetString("SyncView_Message_HashCheck", resourceCulture);
            }
        }
        
        public static string SyncView_Message_Remove {
            get {
                return ResourceManager.GetString("SyncView_Message_Remove", resourceCulture);
            }
        }
        
        public static string TestCodeMenuView {
            get {
                return ResourceManager.GetString("TestCodeMenuView", resourceCulture);
            }
        }
        
        public static string TestCodeMenuView_Button_Back {
            get {
                return ResourceManager.GetString("TestCodeMenuView_Button_Back", resourceCulture);
            }
        }
        
        public static string TestCodeMenuView_Header_ExamName {
            get {
                return ResourceManager.GetString("TestCodeMenuView_Header_ExamName", resourceCulture);
            }
        }
        
        public static string TestCodeMenuView_Header_ExamTime {
            get {
                return ResourceManager.GetString("TestCodeMenuView_Header_ExamTime", resourceCulture);
            }
        }
        
        public static string TestCodeMenuView_Header_ExpirationDate {
            get {
                return ResourceManager.GetString("TestCodeMenuView_Header_ExpirationDate", resourceCulture);
            }
        }
        
        public static string TestCodeMenuView_Header_Status {
            get {
                return ResourceManager.GetString("TestCodeMenuView_Header_Status", resourceCulture);
            }
        }
        
        public static string TestCodeMenuView_Header_TestCode {
            get {
                return ResourceManager.GetString("TestCodeMenuView_Header_TestCode", resourceCulture);
            }
        }
        
        public static string TestCodeMenuView_Header_TestCodeName {
            get {
                return ResourceManager.GetString("TestCodeMenuView_Header_TestCodeName", resourceCulture);
            }
        }
        
        public static string TestCodeMenuView_Header_TestCodeNo {
            get {
                return ResourceManager.GetString("TestCodeMenuView_Header_TestCodeNo", resourceCulture);
            }
        }
        
        /// <summary>
        ///   text_ja と題されたバイト配列のローカライズされたリソースを検索します。
        /// </summary>
        public static byte[] text_ja {
            get {
                object obj = ResourceManager.GetObject("text_ja", resourceCulture);
                return ((byte[])(obj));
            }
        }
    }
}
