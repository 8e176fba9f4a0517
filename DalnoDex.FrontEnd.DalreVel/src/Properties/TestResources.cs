/*
 * Holds the test driver's fixed Japanese display text as read-only static properties, each getter
 * returning a literal. Scenarios read some properties directly and pass others by property name to
 * T.
 */
namespace DalnoDex.FrontEnd.DalreVel.Properties
{
    /// <summary>
    /// テストドライバーの表示用文言
    /// </summary>
    public static class TestResources
    {
        public static string App_UnhandledExceptionMessage { get => "問題が発生したため終了します。担当者にお知らせください。"; }

        public static string App_DuplicateStartup { get => "すでに起動しています。"; }

        public static string StartupView_Message_StartupMessage { get => "準備しています"; }

        public static string Common_Error { get => "エラー"; }

        public static string Common_Warning { get => "注意"; }

        public static string Common_Confirm { get => "確認"; }

        /// <summary>
        /// The embedded newline shows this connection-failure message on two lines, with the
        /// network-check advice on the second.
        /// </summary>
        public static string Common_CommunicationError { get => "サーバーに接続できませんでした。\nネットワークの状態を確認してください。"; }

        public static string Scenario_Information { get => "お知らせ"; }

        public static string Scenario_StartupMessage1 { get => "準備しています"; }

        public static string Scenario_RequireUpdate { get => "更新が必要です。"; }
    }
}
