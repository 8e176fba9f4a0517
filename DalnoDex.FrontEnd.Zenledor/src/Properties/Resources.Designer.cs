namespace DalnoDex.FrontEnd.Zenledor.Properties {
    /// <summary>
    ///   Classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }
        
        /// <summary>
        ///   Retourne l'instance ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("DalnoDex.FrontEnd.Zenledor.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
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
        
        public static string AdminMenuView_Delete {
            get {
                return ResourceManager.GetString("AdminMenuView_Delete", resourceCulture);
            }
        }
        
        public static string AdminMenuView_Download {
            get {
                return ResourceManager.GetString("AdminMenuView_Download", resourceCulture);
            }
        }
        
        public static string AdminMenuView_Mode {
            get {
                return ResourceManager.GetString("AdminMenuView_Mode", resourceCulture);
            }
        }
        
        public static string AdminMenuView_Start {
            get {
                return ResourceManager.GetString("AdminMenuView_Start", resourceCulture);
            }
        }
        
        public static string AdminMenuView_Title {
            get {
                return ResourceManager.GetString("AdminMenuView_Title", resourceCulture);
            }
        }
        
        public static string AdminMenuView_Upload {
            get {
                return ResourceManager.GetString("AdminMenuView_Upload", resourceCulture);
            }
        }
        
        public static string App_DuplicateStartup {
            get {
                return ResourceManager.GetString("App_DuplicateStartup", resourceCulture);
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
        
        public static string ClientCheckView_CheckerLabel {
            get {
                return ResourceManager.GetString("ClientCheckView_CheckerLabel", resourceCulture);
            }
        }
        
        public static string ClientCheckView_MechineLabel {
            get {
                return ResourceManager.GetString("ClientCheckView_MechineLabel", resourceCulture);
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
        
        public static string ComboBoxSelect {
            get {
                return ResourceManager.GetString("ComboBoxSelect", resourceCulture);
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
        
        public static string Continue {
            get {
                return ResourceManager.GetString("Continue", resourceCulture);
            }
        }
        
        public static string Done {
            get {
                return ResourceManager.GetString("Done", resourceCulture);
            }
        }
        
        public static string ExamView_ProgressLabel {
            get {
                return ResourceManager.GetString("ExamView_ProgressLabel", resourceCulture);
            }
        }
        
        public static string LoginView_AboutButton {
            get {
                return ResourceManager.GetString("LoginView_AboutButton", resourceCulture);
            }
        }
        
        public static string LoginView_CloseButton {
            get {
                return ResourceManager.GetString("LoginView_CloseButton", resourceCulture);
            }
        }
        
        public static string LoginView_FailureMessage {
            get {
                return ResourceManager.GetString("LoginView_FailureMessage", resourceCulture);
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
        
        public static string MenuView_ID {
            get {
                return ResourceManager.GetString("MenuView_ID", resourceCulture);
            }
        }
        
        public static string MenuView_LogoutButton {
            get {
                return ResourceManager.GetString("MenuView_LogoutButton", resourceCulture);
            }
        }
        
        public static string MenuView_Reset {
            get {
                return ResourceManager.GetString("MenuView_Reset", resourceCulture);
            }
        }
        
        public static string MenuView_SectionLabel {
            get {
                return ResourceManager.GetString("MenuView_SectionLabel", resourceCulture);
            }
        }
        
        public static string Scenario_DataSync_Download {
            get {
                return ResourceManager.GetString("Scenario_DataSync_Download", resourceCulture);
            }
        }
        
        public static string Scenario_DataSync_HashCheck {
            get {
                return ResourceManager.GetString("Scenario_DataSync_HashCheck", resourceCulture);
            }
        }
        
        public static string Scenario_DataSync_Remove {
            get {
                return ResourceManager.GetString("Scenario_DataSync_Remove", resourceCulture);
            }
        }
        
        public static string Scenario_Information {
            get {
                return ResourceManager.GetString("Scenario_Information", resourceCulture);
            }
        }
        
        public static string Scenario_BralaRelAttention {
            get {
                return ResourceManager.GetString("Scenario_BralaRelAttention", resourceCulture);
            }
        }
        
        public static string Scenario_BralaRelConsent {
            get {
                return ResourceManager.GetString("Scenario_BralaRelConsent", resourceCulture);
            }
        }
        
        public static string Scenario_BralaRelExaminationList {
            get {
                return ResourceManager.GetString("Scenario_BralaRelExaminationList", resourceCulture);
            }
        }
        
        public static string Scenario_BralaRelSetting {
            get {
                return ResourceManager.GetString("Scenario_BralaRelSetting", resourceCulture);
            }
        }
        
        public static string Scenario_BralaRelVideo {
            get {
                return ResourceManager.GetString("Scenario_BralaRelVideo", resourceCulture);
            }
        }
        
        public static string Scenario_LoadingGenerateUI {
            get {
                return ResourceManager.GetString("Scenario_LoadingGenerateUI", resourceCulture);
            }
        }
        
        public static string Scenario_LoadingGroupStatement {
            get {
                return ResourceManager.GetString("Scenario_LoadingGroupStatement", resourceCulture);
            }
        }
        
        public static string Scenario_LoadingGroupStatementProgress {
            get {
                return ResourceManager.GetString("Scenario_LoadingGroupStatementProgress", resourceCulture);
            }
        }
        
        public static string Scenario_LoadingLogic {
            get {
                return ResourceManager.GetString("Scenario_LoadingLogic", resourceCulture);
            }
        }
        
        public static string Scenario_LoadingSetting {
            get {
                return ResourceManager.GetString("Scenario_LoadingSetting", resourceCulture);
            }
        }
        
        public static string Scenario_LoadingUserData {
            get {
                return ResourceManager.GetString("Scenario_LoadingUserData", resourceCulture);
            }
        }
        
        public static string Scenario_LoginMessage {
            get {
                return ResourceManager.GetString("Scenario_LoginMessage", resourceCulture);
            }
        }
        
        public static string Scenario_NotEnoughAppVersion {
            get {
                return ResourceManager.GetString("Scenario_NotEnoughAppVersion", resourceCulture);
            }
        }
        
        public static string Scenario_RequireUpdate {
            get {
                return ResourceManager.GetString("Scenario_RequireUpdate", resourceCulture);
            }
        }
        
        public static string Scenario_StartupMessage1 {
            get {
                return ResourceManager.GetString("Scenario_StartupMessage1", resourceCulture);
            }
        }
        
        public static string Scenario_StartupMessage2 {
            get {
                return ResourceManager.GetString("Scenario_StartupMessage2", resourceCulture);
            }
        }
        
        public static string Scenario_StartupMessage3 {
            get {
                return ResourceManager.GetString("Scenario_StartupMessage3", resourceCulture);
            }
        }
        
        public static string Score {
            get {
                return ResourceManager.GetString("Score", resourceCulture);
            }
        }
        
        public static string Start {
            get {
                return ResourceManager.GetString("Start", resourceCulture);
            }
        }
        
        public static string 漢検受検規約 {
            get {
                return ResourceManager.GetString("漢検受検規約", resourceCulture);
            }
        }
    }
}
