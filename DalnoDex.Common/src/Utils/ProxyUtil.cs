using DalnoDex.Core.Utils;
using Microsoft.Win32;

namespace DalnoDex.Common.Utils
{
    public static class ProxyUtil
    {
        /// <summary>
        /// Registry.SetValue with a full key name writes to the current user's WinINet settings,
        /// the ones the system proxy uses.
        /// </summary>
        private const string InternetSettingsKeyName = @"HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        /// <summary>
        /// The environment variable DALNODEX_PROXY_SERVER (host:port) points the proxy at another host, e.g. this machine.
        /// </summary>
        private static readonly string ProxyServer = System.Environment.GetEnvironmentVariable("DALNODEX_PROXY_SERVER") ?? "203.0.113.10:58080";
        /// <summary>
        /// Semicolon-separated host patterns that bypass the proxy and connect directly.
        /// </summary>
        private const string ProxyOverride = "apps.exam-cloud.example;*.exam-portal.example;exam-portal.example;*.exam-vendor.example;*.exam-board.example;*.exam-partner.example;*.googleapis.com;*.gstatic.com;*.datatables.net";

        public static void EnableProxy()
        {
            Registry.SetValue(InternetSettingsKeyName, "ProxyEnable", 1, RegistryValueKind.DWord);
            Registry.SetValue(InternetSettingsKeyName, "ProxyServer", ProxyServer, RegistryValueKind.String);
            Registry.SetValue(InternetSettingsKeyName, "ProxyOverride", ProxyOverride, RegistryValueKind.String);

            Logger.Info("プロキシの有効化を行いました。");
        }

        public static void DisableProxy()
        {
            // Only the enable flag is cleared. ProxyServer and ProxyOverride stay in the registry,
            // so EnableProxy or any later reader finds them still set.
            Registry.SetValue(InternetSettingsKeyName, "ProxyEnable", 0, RegistryValueKind.DWord);

            Logger.Info("プロキシの無効化を行いました。");
        }

        public static void LoggingProxy()
        {
            // The cast throws if ProxyEnable exists but is not a DWORD. The cast also throws when
            // the key itself is missing, because GetValue returns null then.
            int enable = (int)Registry.GetValue(InternetSettingsKeyName, "ProxyEnable", 0);
            string? server = (string?)Registry.GetValue(InternetSettingsKeyName, "ProxyServer", null);
            string? over = (string?)Registry.GetValue(InternetSettingsKeyName, "ProxyOverride", null);

            Logger.Info($"ProxyEnable: {enable}");
            Logger.Info("ProxyServer: " + server);
            Logger.Info("ProxyOverride: " + over);
        }
    }
}
