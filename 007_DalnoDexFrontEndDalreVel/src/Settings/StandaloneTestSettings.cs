namespace DalnoDex.FrontEnd.DalreVel.Settings
{
    /// <summary>
    /// スタンドアロンテストドライバーの固定設定値。
    /// 本番ドライバーの CoreSettings.BaseUrl に対し、standalone_list_test / landing_test を取得する。
    /// </summary>
    public static class StandaloneTestSettings
    {
        /// <summary>
        /// ベース URL
        /// </summary>
        public const string BaseUrl = "https://cbt.testcenter.example/engine/api/cbt";

        /// <summary>
        /// スタンドアロンアプリ一覧取得 URL（test ステージ）
        /// </summary>
        public const string StandaloneListUrl = "https://cbt.testcenter.example/engine/api/cbt/app/standalone_list_test";

        /// <summary>
        /// ランディング URL（test ステージ）
        /// </summary>
        public const string LandingUrl = "https://cbt.testcenter.example/engine/api/cbt/app/landing_test";
    }
}
