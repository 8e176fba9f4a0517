/*
 * On Windows builds 19041 and later, makes sure the per-user NoTsf3Override2 value under the TSF
 * override key is 1, creating it when absent, and then restarts ctfmon. When the value is already
 * 1, or the build is older, nothing is written and ctfmon is left running. A build number that
 * cannot be read or parsed throws before any registry write.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using DalnoDex.Core.Utils;
using Microsoft.Win32;

namespace DalnoDex.Common.VerticalTypeset.Utils
{
    [ExcludeFromCodeCoverage]
    [SuppressMessage("ReSharper", "InconsistentNaming")] // レジストリ名に寄せる
    public static class ImeUtil
    {
        public static void UseOldIme()
        {
            // 25H1でOSをアップデートすると、Microsoft IMEの変換が遅くなる不具合が確認されたため、IMEを旧バージョンへ復帰させる

            if (!int.TryParse((string)Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", @"CurrentBuild", "0"), out int buildVersion))
            {
                throw new Exception("ビルドバージョンが取得できません。");
            }
            Logger.Info($"Windows CurrentBuild: {buildVersion}");

            if (buildVersion < 19041)
            {
                return;
            }

            try
            {
                // A missing key makes GetValue return null, and unboxing that to int throws the
                // NullReferenceException handled below; a missing value gives the default 0.
                int noTsf3Override2 = (int)Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Input\TSF\Tsf3Override\{03b5835f-f03c-411b-9ce2-aa23e1171e36}", @"NoTsf3Override2", 0);
                Logger.Info($"noTsf3Override2: {noTsf3Override2}");

                if (noTsf3Override2 == 1)
                {
                    return;
                }

                Logger.Info("noTsf3Override2が0なので1を設定します");
                Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Input\TSF\Tsf3Override\{03b5835f-f03c-411b-9ce2-aa23e1171e36}", @"NoTsf3Override2", 1);
            }
            catch (NullReferenceException)
            {
                Logger.Info("エントリが存在しないので作成します");
                Registry.SetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Input\TSF\Tsf3Override\{03b5835f-f03c-411b-9ce2-aa23e1171e36}", @"NoTsf3Override2", 1);
            }

            // Read back only to log what was written.
            int neoNoTsf3Override2 = (int)Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Input\TSF\Tsf3Override\{03b5835f-f03c-411b-9ce2-aa23e1171e36}", @"NoTsf3Override2", 0);
            Logger.Info($"noTsf3Override2: {neoNoTsf3Override2}");

            RebootIme();
        }

        /// <summary>
        /// IMEを再起動する
        /// </summary>
        public static void RebootIme()
        {
            // Takes the first process whose name is "ctfmon". First throws if there is none.
            Process ctfmon = Process.GetProcesses().Where(process => string.Equals(process.ProcessName, "ctfmon", StringComparison.OrdinalIgnoreCase)).First();
            ctfmon.Kill();
            // Started by file name rather than a full path.
            Process.Start(@"ctfmon.exe");
        }
    }
}
