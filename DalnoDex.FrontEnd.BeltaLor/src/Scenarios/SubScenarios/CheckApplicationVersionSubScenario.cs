/*
 * Checks with the remote server whether this client must be updated. If it must, it downloads the
 * new installer, launches it and shuts the application down. CheckApplicationVersionAsync sends
 * the product name, the entry assembly version and the machine name, and treats a non-empty URL in
 * the response as "update needed". Once the user agrees, UpdateAsync shows a progress view and
 * writes the download to a temporary file on a worker thread. It then moves the file to a name
 * taken from the response filename and starts it, asking for elevation when the process is not an
 * administrator.
 */
using DalnoDex.Common.Scenarios;
using DalnoDex.Common.ViewModels;
using DalnoDex.Core.Clients;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Utils;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading.Tasks;
using System.Windows;

namespace DalnoDex.FrontEnd.BeltaLor.Scenarios.SubScenarios
{
    public class CheckApplicationVersionSubScenario : ViewModelScenarioBase
    {
        /// <summary>
        /// Read once from the entry assembly; the same value is sent to the server and logged as
        /// the local version.
        /// </summary>
        public static string AppVersion = Assembly.GetEntryAssembly().GetName().Version.ToString();
        public CheckApplicationVersionSubScenario(ViewModelScenarioBase scenario) : base(scenario)
        {
        }

        public async Task CheckApplicationVersionAsync(string baseUrl, string productName)
        {
            // When updates are disabled locally, the server is not contacted at all.
            if (LocalClient.DisableUpdate)
            {
                return;
            }
            Logger.Info("CheckApplicationVersion Start");
            // 1. 最新のバージョンをリモートサーバーから取得

            var checkVersionResponse = await RemoteClient.Apps.CheckVersionAsync(new
            {
                product_name = productName,
                version = AppVersion,
                machine_name = Environment.MachineName
            });
            checkVersionResponse.EnsureSuccessStatusCode();

            var remoteVersion = checkVersionResponse.Version;
            // The update decision rests only on whether a download URL is present; the local and
            // remote versions are logged but never compared here.
            var hasNeedUpdate = !string.IsNullOrEmpty(checkVersionResponse.Url);
            Logger.Info("LocalVersion =" + AppVersion);
            Logger.Info("RemoteVersion=" + remoteVersion);
            Logger.Info("HasNeedUpdate=" + hasNeedUpdate);
            if (!hasNeedUpdate)
            {
                return;
            }
            var resultMsgCheckVer = MessageBox.Show(T("CheckApplicationVersion_RequireUpdate_Message"),
                T("CheckApplicationVersion_RequireUpdate_Title"), MessageBoxButton.YesNo, MessageBoxImage.Information);   
            if (resultMsgCheckVer == MessageBoxResult.No)
            {
                // Declining the required update ends the application instead of continuing with
                // the current version.
                this.Shutdown();
                return;
            }
            // The URL arrives encrypted and must be decrypted before it can be downloaded.
            var url = AesUtil.Decrypt(checkVersionResponse.Url, "YOUR_UPDATE_URL_KEY");
            await UpdateAsync(url,checkVersionResponse.Filename);
        }

        /// <summary>
        /// The returned task is driven by a TaskCompletionSource. It fails with the worker's inner
        /// exceptions, or completes with true once the worker has finished, which on success is
        /// after shutdown was requested.
        /// </summary>
        private Task UpdateAsync(string url, string filename)
        {
            TaskCompletionSource<bool> result = new TaskCompletionSource<bool>();
            var progressViewModel = new ProgressViewModel(false);
            CurrentContent = progressViewModel;
            progressViewModel.Message.Value = "新しいバージョンをダウンロード中";

            Task.Run(async () =>
            {
                var path = Path.GetTempFileName();
                using (var fs = File.OpenWrite(path))
                {
                    await RemoteClient.Apps.UpdateAppAsync(fs, url, (total, read) =>
                    {
                        progressViewModel.Maximum.Value = 10000;
                        // Progress is scaled to 0..10000 so it can hold hundredths of a percent;
                        // e.g. reading 5,000 of 10,000 bytes gives 5000, shown as "50 %".
                        progressViewModel.Progress.Value = (int)(10000 * read / total);
                        progressViewModel.Status.Value = string.Format("{0} %", progressViewModel.Progress.Value / 100);
                    });
                }
                // Double quotes are stripped and only the last path segment is kept, so
                // "\"setup.exe\"" becomes setup.exe inside the temp folder.
                var downloadPath = Path.Combine(Path.GetTempPath(), Path.GetFileName(filename.Any(s => s.ToString().Equals("\"")) ?
                                    filename.Replace("\"", "") : filename));
                // An existing file of that name is replaced, because File.Move would fail on it.
                if (File.Exists(downloadPath))
                {
                    File.Replace(path, downloadPath, null);
                }
                else
                {
                    File.Move(path, downloadPath);
                }


                try
                {
                    if (!IsAdministrator())
                    {
                        // The runas verb with shell execute asks Windows for elevation; declining
                        // that prompt surfaces as the Win32Exception caught below.
                        var info = new ProcessStartInfo(downloadPath) { Verb = "runas", UseShellExecute = true };
                        Process.Start(info);
                    }
                    else
                    {
                        Process.Start(downloadPath);
                    }
                    AppUtil.Shutdown();
                }
                catch (Win32Exception ex)
                {
                    Logger.Exception(ex);
                    throw;
                }
            }).ContinueWith(t =>
            {
                if (t.IsFaulted)
                {
                    result.TrySetException(t.Exception.InnerExceptions);
                }
                else
                {
                    result.TrySetResult(true);
                }
            });
            return result.Task;
        }

        private static bool IsAdministrator()
        {
            return new WindowsPrincipal(WindowsIdentity.GetCurrent()).IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
