using System;

namespace DalnoDex.Core.Models.Setting
{
    [Flags]
    public enum ModernTextAreaSetting
    {
        /// <summary>
        /// 検索機能が使えます
        /// </summary>
        ShowSearch = 1 << 0,  // 1
    
        /// <summary>
        /// 検索・置換機能が使えます
        /// </summary>
        ShowReplace = 1 << 1, // 2
    
        /// <summary>
        /// 文字カウント機能が使えます
        /// </summary>
        ShowCharCount = 1 << 2, // 4
    
        /// <summary>
        /// コピーボタンが表示されます
        /// </summary>
        ShowCoping = 1 << 3, // 8
    
        /// <summary>
        /// 入力エリアをリサイズできます
        /// </summary>
        CanResize = 1 << 4, // 16
    
        /// <summary>
        /// 文字に色がつけられます
        /// </summary>
        ShowColors = 1 << 5, // 32
    }
}
