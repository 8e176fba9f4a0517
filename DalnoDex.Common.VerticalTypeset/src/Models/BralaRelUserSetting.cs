using DalnoDex.Common.Utils;
using DalnoDex.Common.VerticalTypeset.Utils;
using System;

namespace DalnoDex.Common.VerticalTypeset.Models
{
    /// <summary>
    /// 漢字講座のユーザ固有の設定
    /// </summary>
    public class BralaRelUserSetting
    {
        /// <summary>
        /// 利き手
        /// </summary>
        public DominantHandType DominantHandType { get; set; }

        /// <summary>
        /// 入力方式
        /// </summary>
        public InputMethodType InputMethodType { get; set; }

        /// <summary>
        /// 更新日時
        /// </summary>
        public DateTime UpdatedAt;
    }
}
