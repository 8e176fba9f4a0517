/*
 * Extends ICbtResponse with login data. It pairs settable integer flags with get-only bool views
 * and converts to a User through ToUser.
 */
using DalnoDex.Core.Clients;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Utils;
using Newtonsoft.Json;

namespace DalnoDex.Core.Models.Login
{
    public interface ILoginResponse : ICbtResponse
    {
        string SessionId { get; set; }
        string FullMenuUrl { get; set; }
        // 全画面表示強制フラグ
        int FullscreenFlag { get; set; }
        // キオスクモード強制フラグ
        int KioskFlag { get; set; }
        // ライセンス表示フラグ
        int LicenseFlag { get; set; }
        // ライセンスタイトル
        string LicenseTitle { get; set; }
        // ライセンス内容
        string LicenseBody { get; set; }
        /// <summary>
        /// SelectInputFlag is the raw value behind HasSelectInput.
        /// </summary>
        int SelectInputFlag { get; set; }

        bool NeedsFullscreen { get; }

        bool NeedsKiosk { get; }

        bool HasLicense { get; }

        bool HasSelectInput { get; }

        User ToUser();
    }
}
