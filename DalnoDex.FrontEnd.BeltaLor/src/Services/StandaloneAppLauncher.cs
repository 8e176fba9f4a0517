/*
 * Starts a locally installed standalone application as a child process. Launch matches the
 * requested name and version against the supplied definitions, reads manifest.json from that
 * version's folder, resolves the exe path from the manifest and builds a command line before
 * starting the process. Lookup, manifest, path and start failures are logged and reported as false
 * instead of being thrown. The command line begins with the quoted path of the running host exe,
 * then the definition's expanded argument templates, then any caller-supplied arguments.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using DalnoDex.Core.Models.StandaloneApp;
using DalnoDex.Core.Services.Application;
using DalnoDex.Core.Utils;

namespace DalnoDex.FrontEnd.BeltaLor.Services
{
    /// <summary>
    /// standalone_appsのexe起動
    /// </summary>
    public class StandaloneAppLauncher
    {
        private readonly StandaloneAppPathService _pathService;
        /// <summary>
        /// This is never null, because a null list passed to the constructor becomes empty, and
        /// then every lookup in Launch fails.
        /// </summary>
        private readonly List<StandaloneAppDefinition> _appDefinitions;

        private readonly string _baseUrl;
        private readonly string _engineName;

        public StandaloneAppLauncher(
            StandaloneAppPathService pathService,
            List<StandaloneAppDefinition> appDefinitions,
            string baseUrl = null,
            string engineName = null)
        {
            _pathService = pathService;
            _appDefinitions = appDefinitions ?? new List<StandaloneAppDefinition>();
            _baseUrl = baseUrl ?? "";
            _engineName = engineName ?? "";
        }

        /// <summary>
        /// 指定アプリを起動
        /// </summary>
        public bool Launch(string appName, string version, string additionalArgs = null)
        {
            // app_nameからdefinitionを取得
            var definition = _appDefinitions.FirstOrDefault(a => 
                string.Equals(a.AppName, appName, StringComparison.OrdinalIgnoreCase) && 
                string.Equals(a.Version, version, StringComparison.OrdinalIgnoreCase));
            // Name and version are both compared ignoring case, and the first match wins, so a
            // later duplicate definition is never used.
            if (definition == null)
            {
                Logger.Info("RunApp: 未知のアプリ名: " + appName + " " + version);
                return false;
            }

            // manifest.json読み込み
            var versionFolder = _pathService.GetAppVersionFolder(definition.AppName, definition.Version);
            var manifestPath = Path.Combine(versionFolder, "manifest.json");
            if (!File.Exists(manifestPath))
            {
                Logger.Info("RunApp: manifest.json が見つかりません: " + manifestPath);
                return false;
            }

            StandaloneAppManifest manifest;
            // Any exception from reading the manifest becomes a logged false.
            try
            {
                manifest = StandaloneAppManifestValidator.ReadManifest(manifestPath);
            }
            catch (Exception ex)
            {
                Logger.Info("RunApp: manifest.json の読み込みに失敗: " + appName + " error=" + ex.Message);
                return false;
            }

            // exe絶対パス生成
            string exePath;
            try
            {
                // Only ArgumentException from the path service is turned into false; other
                // exception types reach the caller.
                exePath = _pathService.GetExePath(definition.AppName, definition.Version, manifest.ExeRelativePath);
            }
            catch (ArgumentException ex)
            {
                Logger.Info("RunApp: exe パスが不正です: " + ex.Message);
                return false;
            }

            // A well-formed path to a file that does not exist also returns false.
            if (!File.Exists(exePath))
            {
                Logger.Info("RunApp: exe が見つかりません: " + exePath);
                return false;
            }

            // 起動時引数の生成
            var args = BuildLaunchArgs(definition, additionalArgs);

            Logger.Info("RunApp: 起動 " + appName + " v" + definition.Version + " exe=" + exePath + " args=" + args);

            try
            {
                // UseShellExecute false starts the exe directly, not through the shell. True means
                // only that Process.Start returned; the child's own outcome is not awaited.
                Process.Start(new ProcessStartInfo(exePath)
                {
                    Arguments = args,
                    UseShellExecute = false,
                });
                return true;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                Logger.Info("RunApp: 起動失敗: " + appName + " error=" + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 親exeパス取得
        /// </summary>
        public static string GetParentExePath()
        {
            // The entry assembly can be null, for example when the code is called from unmanaged
            // code, so it falls back to the assembly containing this code.
            return Assembly.GetEntryAssembly()?.Location ?? Assembly.GetExecutingAssembly().Location;
        }

        /// <summary>
        /// 起動時引数を生成
        /// </summary>
        private string BuildLaunchArgs(StandaloneAppDefinition definition, string additionalArgs)
        {
            // For example, templates "--app={app_name}" and "--ver={version}" with app "Viewer",
            // version "1.2" and extra "-debug" give: quoted host path, "--app=Viewer",
            // "--ver=1.2", -debug.
            var argsList = new List<string>();

            // 親exeのフルパスを先頭に配置
            argsList.Add("\"" + GetParentExePath() + "\"");

            // JSON定義のtemplate適用
            if (definition.LaunchArgsTemplate != null && definition.LaunchArgsTemplate.Count > 0)
            {
                string parentPath = GetParentExePath();
                foreach (var tmpl in definition.LaunchArgsTemplate)
                {
                    string arg = tmpl
                        .Replace("{parent_path}", parentPath)
                        .Replace("{app_name}", definition.AppName)
                        .Replace("{version}", definition.Version);
                    // Each expanded template is wrapped in double quotes, so a value containing
                    // spaces stays a single argument.
                    argsList.Add("\"" + arg + "\"");
                }
            }

            // 追加引数の付加
            if (!string.IsNullOrWhiteSpace(additionalArgs))
            {
                // Extra arguments are appended as given, without quotes, so the caller decides how
                // they split.
                argsList.Add(additionalArgs);
            }

            return string.Join(" ", argsList);
        }
    }
}
