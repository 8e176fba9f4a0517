using System;
using System.Diagnostics;
using System.Linq;
using DalnoDex.Core.Utils;
using Microsoft.Win32;

namespace DalnoDex.Common.Utils
{
    /// <summary>
    /// Microsoft IME settings reset before each login. UseOldIme and RebootIme are the same as in
    /// DalnoDex.Common.VerticalTypeset.Utils.ImeUtil; the other settings are per-user MS-IME
    /// registry values.
    /// </summary>
    public static class ImeUtil
    {
        private const string TsfOverrideKey = @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Input\TSF\Tsf3Override\{03b5835f-f03c-411b-9ce2-aa23e1171e36}";
        private const string MsImeKey = @"HKEY_CURRENT_USER\SOFTWARE\Microsoft\IME\15.0\IMEJP\MSIME";

        public static void UseOldIme()
        {
            // 25H1でOSをアップデートすると、Microsoft IMEの変換が遅くなる不具合が確認されたため、IMEを旧バージョンへ復帰させる
            if (!int.TryParse((string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", @"CurrentBuild", "0"), out int buildVersion))
            {
                throw new Exception("ビルドバージョンが取得できません。");
            }
            Logger.Info($"Windows CurrentBuild: {buildVersion}");

            // Builds older than 19041 are left as they are.
            if (buildVersion < 19041)
            {
                return;
            }

            // A missing entry reads as 0 and is created.
            var noTsf3Override2 = Registry.GetValue(TsfOverrideKey, "NoTsf3Override2", 0) as int? ?? 0;
            Logger.Info($"noTsf3Override2: {noTsf3Override2}");
            // A value of 1 means the older IME is already selected, so the IME is not restarted.
            if (noTsf3Override2 == 1)
            {
                return;
            }

            Registry.SetValue(TsfOverrideKey, "NoTsf3Override2", 1);
            Logger.Info("noTsf3Override2=1");

            // The IME process is restarted so the new registry value takes effect now.
            RebootIme();
        }

        /// <summary>
        /// IMEを再起動する
        /// </summary>
        public static void RebootIme()
        {
            var ctfmon = Process.GetProcesses().FirstOrDefault(process => string.Equals(process.ProcessName, "ctfmon", StringComparison.OrdinalIgnoreCase));
            ctfmon?.Kill();
            Process.Start(@"ctfmon.exe");
        }

        /// <summary>
        /// Hides the word comments (usage notes) in the candidate list.
        /// </summary>
        public static void DisableShowWordComment() => SetMsIme("ShowWordComment", 0);

        /// <summary>
        /// Turns off input prediction and the learning of conversions.
        /// </summary>
        public static void DisablePredictionAndLearning()
        {
            SetMsIme("EnablePrediction", 0);
            SetMsIme("EnableLearning", 0);
        }

        /// <summary>
        /// Turns kana input off, so keys type romaji.
        /// </summary>
        public static void DisableKanaMode() => SetMsIme("KanaMode", 0);

        private static void SetMsIme(string name, int value)
        {
            Registry.SetValue(MsImeKey, name, value, RegistryValueKind.DWord);
            Logger.Info($"MSIME {name}={value}");
        }
    }
}
