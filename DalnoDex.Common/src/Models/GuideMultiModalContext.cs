namespace DalnoDex.Common.Models
{
    /// <summary>
    /// モーダル版ガイドウインドウ初期化用パラメータクラス
    /// </summary>
    public class GuideMultiModalContext : GuideMultiContext
    {
    }
}
