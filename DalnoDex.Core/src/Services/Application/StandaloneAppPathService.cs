/*
 * Builds and checks the folder layout for installed standalone apps: <product
 * folder>\Apps\production\normal\<app>\<version>. Temporary download folders sit beside the
 * version folders, and the exe path must stay inside its version folder. Every app name and
 * version passes ValidateName before being joined, so a name containing separators, or exactly
 * "..", throws ArgumentException. GetExePath and GetInstallState call the virtual path methods, so
 * a subclass that overrides those also moves their results.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using DalnoDex.Core.Services.Environment;

namespace DalnoDex.Core.Services.Application
{
    public class StandaloneAppPathService
    {
        private const string AppsFolderName = "Apps";

        private readonly IEnvironmentService _environmentService;

        public StandaloneAppPathService(IEnvironmentService environmentService)
        {
            _environmentService = environmentService;
        }

        public virtual string GetAppsRootFolder()
        {
            // Example: with product folder P, the root is P\Apps\production\normal.
            return Path.Combine(_environmentService.GetProductFolder(), AppsFolderName, "production", "normal");
        }

        public virtual string GetAppVersionFolder(string appName, string version)
        {
            ValidateName(appName, "appName");
            ValidateName(version, "version");
            return Path.Combine(GetAppsRootFolder(), appName, version);
        }

        public virtual string GetAppFolder(string appName)
        {
            ValidateName(appName, "appName");
            return Path.Combine(GetAppsRootFolder(), appName);
        }

        public string GetExePath(string appName, string version, string exeRelativePath)
        {
            ValidateName(appName, "appName");
            ValidateName(version, "version");
            if (string.IsNullOrWhiteSpace(exeRelativePath))
            {
                throw new ArgumentException("exe_relative_path が空です", "exeRelativePath");
            }
            // Resolves the exe path and requires it to stay under the version folder.
            // "bin\app.exe" passes, while "..\..\other\app.exe" resolves outside and throws
            // ArgumentException. An absolute exeRelativePath replaces the base in Path.Combine and
            // is caught by the same test.
            string fullPath = Path.GetFullPath(Path.Combine(GetAppVersionFolder(appName, version), exeRelativePath));
            string baseFull = Path.GetFullPath(GetAppVersionFolder(appName, version));
            if (!baseFull.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                baseFull += Path.DirectorySeparatorChar;
            }
            if (!fullPath.StartsWith(baseFull, StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("exe_relative_path がバージョンフォルダ外を指しています: " + exeRelativePath, "exeRelativePath");
            }
            return fullPath;
        }

        public virtual string GetTempDownloadFolder(string appName, string version)
        {
            ValidateName(appName, "appName");
            ValidateName(version, "version");
            // Each call returns a fresh name such as ".tmp-1.2.0-" followed by 32 hex digits,
            // placed beside the app's version folders.
            return Path.Combine(GetAppsRootFolder(), appName, $".tmp-{version}-{Guid.NewGuid():N}");
        }

        /// <summary>
        /// Only two states are returned. Whether the version folder and its manifest.json exist
        /// decides the state, and no file contents are compared.
        /// </summary>
        public StandaloneAppInstallState GetInstallState(DalnoDex.Core.Models.StandaloneApp.StandaloneAppDefinition definition)
        {
            string versionFolder = GetAppVersionFolder(definition.AppName, definition.Version);
            if (!Directory.Exists(versionFolder))
            {
                return StandaloneAppInstallState.NotInstalled;
            }
            // マニフェストがないフォルダは壊れた配置とみなす
            if (!File.Exists(Path.Combine(versionFolder, "manifest.json")))
            {
                return StandaloneAppInstallState.NotInstalled;
            }
            return StandaloneAppInstallState.UpToDate;
        }

        private static readonly Regex SafeNamePattern = new Regex(@"^[a-zA-Z0-9_\.\-]+$");

        private static void ValidateName(string value, string paramName)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                throw new ArgumentException(paramName + " が空です", paramName);
            }
            // ".." matches the character pattern, so it is rejected separately; names with path
            // separators, spaces or colons fail the pattern itself.
            if (!SafeNamePattern.IsMatch(value) || value == "..")
            {
                throw new ArgumentException(paramName + " に不正な文字が含まれています: " + value, paramName);
            }
        }
    }
}
