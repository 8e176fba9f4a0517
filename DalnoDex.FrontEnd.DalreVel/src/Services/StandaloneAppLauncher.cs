/*
 * Starts a synced standalone app in response to runapp. Launch finds the app definition by name
 * and version and reads manifest.json from that version's folder. It has the path service build
 * the exe path from the manifest's relative path, checks that the exe exists, and starts it
 * without the shell, using arguments built from the definition's template. Each expected failure
 * is logged and returns false, so callers only see success or failure.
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
using Logger = DalnoDex.Core.Utils.Logger;

namespace DalnoDex.FrontEnd.DalreVel.Services
{
    /// <summary>
    /// runapp コマンドでスタンドアロンアプリを起動するサービス。
    /// バリデーション済みの exe パスと定義済み引数で Process.Start する。
    /// 起動失敗時はログを残して false を返し、呼出し元がユーザーへ通知する。
    /// </summary>
    public class StandaloneAppLauncher
    {
        private readonly StandaloneAppPathService _pathService;
        /// <summary>
        /// Null becomes an empty list in the constructor, so lookups never hit null.
        /// </summary>
        private readonly List<StandaloneAppDefinition> _appDefinitions;
        private readonly string _baseUrl;
        private readonly string _engineName;

        public StandaloneAppLauncher(
            StandaloneAppPathService pathService,
            List<StandaloneAppDefinition> appDefinitions,
            string? baseUrl = null,
            string? engineName = null)
        {
            _pathService = pathService;
            _appDefinitions = appDefinitions ?? new List<StandaloneAppDefinition>();
            _baseUrl = baseUrl ?? "";
            _engineName = engineName ?? "";
        }

        /// <summary>
        /// 指定されたアプリ名・バージョンのスタンドアロンアプリを起動する
        /// </summary>
        /// <param name="appName">アプリ名</param>
        /// <param name="version">バージョン（完全一致）</param>
        /// <param name="additionalArgs">追加のコマンドライン引数（null または空なら LaunchArgsTemplate のみを使用）</param>
        /// <returns>起動要求を発行できたら true</returns>
        public bool Launch(string appName, string version, string? additionalArgs = null)
        {
            // Both name and version are compared case-insensitively, so "App" "1.0" matches a
            // definition "app" "1.0". With duplicates, the first matching definition wins.
            var definition = _appDefinitions.FirstOrDefault(a =>
                string.Equals(a.AppName, appName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(a.Version, version, StringComparison.OrdinalIgnoreCase));

            if (definition == null)
            {
                Logger.Info($"RunApp: 未知のアプリ名: {appName} {version}");
                return false;
            }

            // manifest.json からバリデーション済みの exe 相対パスを取得する
            var versionFolder = _pathService.GetAppVersionFolder(definition.AppName, definition.Version);
            // The manifest always sits directly in the version folder under this fixed file name.
            var manifestFilePath = Path.Combine(versionFolder, "manifest.json");
            if (!File.Exists(manifestFilePath))
            {
                Logger.Info($"RunApp: manifest.json が見つかりません: {manifestFilePath}");
                return false;
            }

            StandaloneAppManifest manifest;
            try
            {
                // Any read or validation error here, whatever its type, becomes a false result.
                manifest = StandaloneAppManifestValidator.ReadManifest(manifestFilePath);
            }
            catch (Exception ex)
            {
                Logger.Info($"RunApp: manifest.json の読み込みに失敗: {appName} error={ex.Message}");
                return false;
            }

            // アプリ名・exe 相対パスをバリデーションして exe パスを作る
            string exePath;
            try
            {
                // Paths are built from the definition's own name and version casing, not from the
                // requested strings. Only ArgumentException counts as a bad path; other exception
                // types propagate to the caller.
                exePath = _pathService.GetExePath(definition.AppName, definition.Version, manifest.ExeRelativePath);
            }
            catch (ArgumentException ex)
            {
                Logger.Info($"RunApp: exe パスが不正です: {ex.Message}");
                return false;
            }

            if (!File.Exists(exePath))
            {
                Logger.Info($"RunApp: exe が見つかりません: {exePath}");
                return false;
            }

            // Built only after every file check passes, so a failed lookup never resolves a
            // template.
            var launchArgs = BuildLaunchArgs(definition, additionalArgs);
            Logger.Info($"RunApp: 起動 {appName} v{definition.Version} exe={exePath} args={launchArgs}");

            try
            {
                // With UseShellExecute off, exePath is started directly as an executable and not
                // through a shell association.
                var psi = new ProcessStartInfo(exePath)
                {
                    Arguments = launchArgs,
                    UseShellExecute = false,
                };
                // True means only that the process was started; its exit and result are not waited
                // for.
                Process.Start(psi);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Exception(ex);
                Logger.Info($"RunApp: 起動失敗: {appName} error={ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// 親プロセス（このアプリ）の実行ファイルパスを返す
        /// </summary>
        public static string? GetParentExePath()
        {
            // GetEntryAssembly can return null, for example when the entry point is not managed
            // code. The executing assembly is then used instead.
            var entryAssembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return entryAssembly.Location;
        }

        /// <summary>
        /// LaunchArgsTemplate から実際の起動引数文字列を生成する
        /// </summary>
        private string BuildLaunchArgs(StandaloneAppDefinition definition, string? additionalArgs)
        {
            // The first token is always the quoted path of this driver's executable, even when the
            // template is empty.
            var tokens = new List<string>();
            // 第一引数は実行元ファイルのフルパス
            tokens.Add("\"" + (GetParentExePath() ?? "") + "\"");

            if (definition.LaunchArgsTemplate != null && definition.LaunchArgsTemplate.Count > 0)
            {
                var parentPath = GetParentExePath() ?? "";
                foreach (var arg in definition.LaunchArgsTemplate)
                {
                    // Placeholders are replaced by plain text. For example, template
                    // "{app_name}-{version}" for app "Foo" version "1.2" resolves to Foo-1.2.
                    var resolved = arg
                        .Replace("{parent_path}", parentPath)
                        .Replace("{app_name}", definition.AppName)
                        .Replace("{version}", definition.Version);
                    // Each template argument is wrapped in double quotes, so spaces in a resolved
                    // value stay inside one argument.
                    tokens.Add("\"" + resolved + "\"");
                }
            }

            if (!string.IsNullOrWhiteSpace(additionalArgs))
            {
                // Added as given without quotes, so a string like "-a -b" is passed on as two
                // separate arguments.
                tokens.Add(additionalArgs);
            }

            // Template ["{app_name}"], app "Foo" and additional "-v" give "<driver path>" "Foo"
            // -v.
            return string.Join(" ", tokens);
        }
    }
}
