namespace DalnoDex.FrontEnd.DalreVel.Settings
{
    /// <summary>
    /// スタンドアロンテストドライバーの固定設定値。
    /// 本番ドライバーの CoreSettings.BaseUrl に対し、standalone_list_test / landing_test を取得する。
    /// </summary>
    public static class StandaloneTestSettings
    {
        /// <summary>
        /// ベース URL（起動時の第 1 引数で置き換えられる）
        /// </summary>
        public static string BaseUrl { get; set; } = "https://cbt.testcenter.example/engine/api/cbt";

        /// <summary>
        /// スタンドアロンアプリ一覧取得 URL（test ステージ）
        /// </summary>
        public static string StandaloneListUrl => BaseUrl + "/app/standalone_list_test";

        /// <summary>
        /// ランディング URL（test ステージ）
        /// </summary>
        public static string LandingUrl => BaseUrl + "/app/landing_test";
    }
}
