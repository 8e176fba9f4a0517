/*
 * Menu view model for this front end, adding certificate and user-report flags, exam data
 * download, a summary action and a Roma/Kana input-mode toggle to the base menu. Outside work goes
 * through events: the host attaches version-check and download handlers, and Download calls them
 * in that order before asking where to save the bytes. The input mode is held in a static field,
 * so a new instance starts with the mode last chosen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using DalnoDex.Common.Utils;
using DalnoDex.Common.ViewModels;
using DalnoDex.Core.Clients;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Login;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Utils;
using Microsoft.Win32;
using Reactive.Bindings;
using System.Reactive.Linq;
using System.Collections.Concurrent;

namespace DalnoDex.FrontEnd.BeltaLor.ViewModels
{
    public class BeltaLorMenuViewModel : MenuViewModel
    {
        private bool _enableUserReport = false;
        private bool _enableFinishCertificate = false;

        public bool ShowFinishCertificate { get; set; }
        public string FinishCertificateReportName { get; set; }
        public event Action FinishCertificateEvent;
        public bool ShowUserReport { get; set; }
        /// <summary>
        /// Only the two Enable flags raise change notifications; the Show and name properties are
        /// plain auto-properties, so set them before the view binds.
        /// </summary>
        public bool EnableUserReport
        {
            get { return _enableUserReport; }
            set
            {
                _enableUserReport = value;
                RaisePropertyChanged("EnableUserReport");
            }
        }
        public bool EnableFinishCertificate
        {
            get { return _enableFinishCertificate; }
            set
            {
                _enableFinishCertificate = value;
                RaisePropertyChanged("EnableFinishCertificate");
            }
        }
        public string UserReportName { get; set; }
        public string UserReportButtonName { get; set; }
        public event Action UserReportEvent;

        /// <summary>
        /// The event returns a Task, so the view model awaits the handler's result; if several
        /// handlers are attached, only the last one's result comes back.
        /// </summary>
        public delegate Task<ExamDataCheckVersionResponse> ExamDataCheckVersion(ExaminationListItem examinationItem);
        public event ExamDataCheckVersion ExamDataCheckVersionEvent;

        public delegate Task<ExamDataDownloadResponse> ExamDataDownload(ExaminationListItem examinationItem, ExamDataCheckVersionFile file);
        public event ExamDataDownload ExamDataDownloadEvent;

        public event Action<ExaminationListItem> SummaryEvent;

        /// <summary>
        /// Shared by all instances and updated by the IsRoma subscription, so the chosen mode
        /// outlives any one menu.
        /// </summary>
        public static bool isRoma = true;

        public ReactiveProperty<bool> IsRoma { get; set; }
        public ReactiveProperty<bool> IsKana { get; set; }
        public bool HasSelectInput { get; }

        public ReactiveProperty<string> Name { get; } = new ReactiveProperty<string>("");

        public ReactiveCommand<ExaminationListItem> DownloadCommand { get; } = new ReactiveCommand<ExaminationListItem>();
        public ReactiveCommand<ExaminationListItem> SummaryCommand { get; } = new ReactiveCommand<ExaminationListItem>();

        /// <summary>
        /// Only passes to the base class; the commands, HasSelectInput and the input-mode
        /// properties are wired up by the other constructor.
        /// </summary>
        public BeltaLorMenuViewModel(User user, bool isLogoutable = true) : base(user, isLogoutable)
        {
        }

        /// <summary>
        /// Returns without doing anything when no version-check handler is attached. Only the first
        /// file in the response is downloaded.
        /// </summary>
        private async Task Download(ExaminationListItem item)
        {
            if (ExamDataCheckVersionEvent == null) {
                return;
            }
            var response = await ExamDataCheckVersionEvent(item);
            // Nothing is downloaded when the response has no files.
            var file = response.Files.FirstOrDefault();
            if (file == null) {
                return;
            }
            var downloadResponse = await ExamDataDownloadEvent(item, file);
            // The file contents arrive as base64, and an invalid string throws FormatException
            // here.
            var data = Convert.FromBase64String(downloadResponse.contents);
            // Both hashes are only logged for comparison, and a mismatch does not stop the save.
            Logger.Info("    file.hash = " + file.Hash);
            Logger.Info("download.hash = " + HashUtil.Sha1Digest(data));
            var sfd = new SaveFileDialog();
            sfd.FileName = file.Name;
            sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            sfd.Title = "保存先を指定してください";
            // ShowDialog returns bool?, so only an explicit true writes the file; cancel or null
            // leaves nothing written.
            var result = sfd.ShowDialog();
            if (result == true) {
                FileUtil.WriteAllBytes(sfd.FileName, data);
                MessageBoxUtil.Show("ダウンロードに成功しました。", "確認", MessageBoxButton.OK);
            }
        }

        public BeltaLorMenuViewModel(User user, IEnumerable<TestSection> testSectionList, ILoginResponse loginResponse, bool isLogoutable = false)
            : base(user, testSectionList, isLogoutable)
        {
            HasSelectInput = loginResponse.HasSelectInput;

            // The async lambda is passed where an Action is expected, so the command does not wait
            // for the download to finish.
            DownloadCommand.Subscribe(async (item) => {
                await Download(item);
            });
            SummaryCommand.Subscribe((item) => {
                SummaryEvent?.Invoke(item);
            });

            // Seeded from the static field. Subscribing raises the current value at once, so the
            // stored input method is applied to the system as soon as the instance is built.
            IsRoma = new ReactiveProperty<bool>(isRoma);
            IsRoma.Subscribe(x =>
            {
                isRoma = x;
                if (x) InputUtil.SetInputMethodRoma();
                else InputUtil.SetInputMethodKana();
            });
            // IsKana is always the inverse of IsRoma; the false start value is replaced by the
            // first value IsRoma raises, and setting IsKana does not change IsRoma.
            IsKana = IsRoma.Select(x => !x).ToReactiveProperty(false);
        }

        /// <summary>
        /// Does nothing when no handler is attached; the same holds for DoUserReport.
        /// </summary>
        public void DoFinishCertificate()
        {
            FinishCertificateEvent?.Invoke();
        }

        public void DoUserReport()
        {
            UserReportEvent?.Invoke();
        }
    }
}
