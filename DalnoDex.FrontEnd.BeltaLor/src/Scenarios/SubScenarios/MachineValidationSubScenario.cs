/*
 * Runs the client environment checks, shows their results and decides whether the client may
 * continue. Five checkers cover OS, memory, disk, network reachability and time synchronisation.
 * They are displayed through one view model, run in that order, then refreshed on screen. When all
 * pass, the method returns true after a short pause. Otherwise it classifies the failures as a
 * warning (continue) or an error (stop), shows the matching message and colour, and waits for the
 * Next button before returning that decision.
 */
using DalnoDex.Common.ViewModels;
using DalnoDex.Core.Domains.Checkers;
using DalnoDex.Core.Domains.Checkers.Time;
using DalnoDex.Core.Utils;
using DalnoDex.Common.Scenarios;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Media;

namespace DalnoDex.FrontEnd.BeltaLor.Scenarios.SubScenarios
{
    public class MachineValidationSubScenario : ViewModelScenarioBase
    {
        public MachineValidationSubScenario(ViewModelScenarioBase scenario) : base(scenario)
        {
        }
        /// <summary>
        /// クライアントの環境チェックを行います。
        /// </summary>
        /// <returns>チェック結果</returns>
        public async Task<bool> ShowMachineValidation(string baseUrl)
        {
            // The order in which checkers are added matters: later code reads index 0 as OS, index
            // 1 as memory, and the first four as everything but time sync.
            List<IChecker> checkers = new List<IChecker>();

            var osChecker = new OsChecker(OsType.Windows, new WmiOsVersionDetector());
            checkers.Add(osChecker);

            // The first argument is 3 GiB, that is 3 × 1024³ bytes.
            var memoryChecker = new MemorySizeChecker(3L * 1024 * 1024 * 1024, 0);
            checkers.Add(memoryChecker);

            var diskChecker =
                new DiskSizeChecker(1000000000, 1.5e9);
            checkers.Add(diskChecker);

            var networkChecker =
                new NetworkReachabilityChecker(new Uri(baseUrl), 120);
            checkers.Add(networkChecker);

            // Server time is fetched from app/server_time under the base URL and parsed with the
            // given format.
            var timeGetter = new HttpTimeGetter(new Uri(baseUrl + "/app/server_time"), "yyyy-MM-ddTHH:mm:ssZ");
            var timeSyncChecker = new TimeSyncChecker(timeGetter, TimeSpan.FromSeconds(3), TimeSpan.FromDays(1),
                TimeSpan.FromSeconds(10));
            checkers.Add(timeSyncChecker);


            // ビューモデルを作成し、カレントビューモデルを更新する。
            var clientCheckViewModel = new ClientCheckViewModel(checkers)
            {
                Title =
                {
                    Value = Resources.ClientCheckView_Label_Header
                }
            };
            CurrentContent = clientCheckViewModel;

            // 各チェック処理を実行
            osChecker.Check();
            memoryChecker.Check();
            diskChecker.Check();
            // The two network checks are awaited one after the other, after the local checks have
            // finished.
            await networkChecker.CheckAsync();
            await timeSyncChecker.CheckAsync();

            foreach (var item in clientCheckViewModel.CheckerList)
            {
                // View側で反映されるようにNotifyを行う
                item.ForceNotify();
            }

            // On full success no Next click is awaited; the success message stays for one second
            // and true is returned.
            if (checkers.All(x => x.Result))
            {
                clientCheckViewModel.Message.Value = Resources.ClientCheckView_Message_Result_Success;
                await Task.Delay(1000);
                Logger.Success("ShowMachineValidation");
                return true;
            }

            //不合格項目の合格と不合格かを確認する
            var hasWarning = false;
            var StatusMessage = "";

            // OS and memory failures count only as warnings; each one appends its message line to
            // StatusMessage.
            if (!checkers[0].Result)
            {
                hasWarning = true;
                StatusMessage = StatusMessage + T("ClientCheckView_Message_Result_Warning_OS") + "\n";
            }
            if (!checkers[1].Result) // メモリ容量
            {
                hasWarning = true;
                StatusMessage = StatusMessage + T("ClientCheckView_Message_Result_Warning_Memory") + "\n";
            }

            bool rst = false;
            // An invalid registry state reported by the time-sync check is an error, whatever the
            // other results are.
            if (!timeSyncChecker.ValidRegistry) // レジストリ整合性
            {
                clientCheckViewModel.HasError.Value = true;
                clientCheckViewModel.Message.Value =
                    T("ClientCheckView_Message_Result_Error");
                clientCheckViewModel.StatusColorBrush.Value = Brushes.Red;
                rst = false;
            }
            else if (hasWarning && diskChecker.Result && networkChecker.Result)
            {
                // Reached when OS or memory failed but disk and network passed; e.g. only the OS
                // failing gives the OS warning line followed by the guide text, a yellow status
                // and true.
                StatusMessage = StatusMessage + T("ClientCheckView_Message_Result_Warning_Guide");
                clientCheckViewModel.HasWarning.Value = hasWarning;
                clientCheckViewModel.Message.Value = StatusMessage;
                clientCheckViewModel.StatusColorBrush.Value = Brushes.Yellow;
                rst = true;
            }
            else
            {
                if (checkers.Take(4).All(x => x.Result))
                {
                    if (checkers.Skip(5).All(x => x.Result))
                    {
                        clientCheckViewModel.HasWarning.Value = true;
                        clientCheckViewModel.Message.Value = T("ClientCheckView_Message_Result_Warning");
                        clientCheckViewModel.StatusColorBrush.Value = Brushes.Yellow;
                        rst = true;
                    }
                    else
                    {
                        clientCheckViewModel.HasError.Value = true;
                        clientCheckViewModel.Message.Value =
                            T("ClientCheckView_Message_Result_Error");
                        clientCheckViewModel.StatusColorBrush.Value = Brushes.Red;
                        rst = false;
                    }
                }
                else
                {
                    // Here disk or network failed, with or without OS or memory warnings, so the
                    // client is stopped with an error.
                    clientCheckViewModel.HasError.Value = true;
                    clientCheckViewModel.Message.Value =
                        T("ClientCheckView_Message_Result_Error");
                    clientCheckViewModel.StatusColorBrush.Value = Brushes.Red;
                    rst = false;
                }
            }

            var result = new TaskCompletionSource<bool>();
            // Every outcome except full success waits for Next; only then is rst returned, so an
            // error comes back as false after the click.
            clientCheckViewModel.ClickNextEvent += () => { result.TrySetResult(true); };

            await result.Task;

            return rst;
        }
    }
}
