namespace DalnoDex.Core.Models.Setting
{
    public enum UsePdfMode
    {
        Default = 0,    // 配信からもらったものを使用する
        UsePdfFixedRight = 1,   // 右寄せ固定PDF
        NotUse = 2,     // リンクを無効にする
        UsePdfToggle = 3,   // 開閉式PDF
        UsePdfFixedLeft = 4,    // 左寄せ固定PDF
        UsePdfSearchableRight = 5,  // 右寄せ固定PDF（PDF内検索対応）
        UsePdfSearchableLeft = 6,   // 左寄せ固定PDF（PDF内検索対応）
        External = 7,   // 外部プレビュー

    }
}
