/*
 * Uploads every listed user's recorded data and reports progress through UploadCount and
 * UploadedCount. For each user it reads the index JSON, encodes each sound to Ogg, and stores the
 * sound's SHA-1 hash back into the index. It then uploads the index, responses, sounds and logs,
 * and finally sends one upload notification. UploadCommand is disabled while IsUploading is true,
 * so a second run cannot start until the current one ends.
 */
using DalnoDex.Core.Models;
using DalnoDex.Core.Services.Administration;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Utils;
using Livet.Messaging;
using Newtonsoft.Json.Linq;
using Reactive.Bindings;
using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Security.Cryptography;
using System.Windows;

namespace DalnoDex.Common.ViewModels
{
    public class UploadViewModel : ViewModelBase
    {
        public ReactiveCommand BackCommand { get; private set; }
        public delegate void BackedMethodDelegate();
        public event BackedMethodDelegate BackedEvent;

        public event ErrorDelegate ErrorEvent;

        private readonly string _macAddress;
        private readonly IEnvironmentService _environmentService;

        public ReactiveCommand UploadCommand { get; private set; }
        public ReactiveProperty<int> UploadedCount { get; private set; }
        public ReactiveProperty<int> UploadCount { get; private set; }
        public ReactiveProperty<bool> IsUploading { get; private set; }

        public UploadViewModel(string macAddress, IEnvironmentService environmentService)
        {
            _macAddress = macAddress;
            _environmentService = environmentService;
            IsUploading = new ReactiveProperty<bool>();
            BackCommand = new ReactiveCommand();
            BackCommand.Subscribe(_ => BackedEvent?.Invoke());
            // IsUploading is cleared on both success and failure in Upload, re-enabling this
            // command.
            UploadCommand = IsUploading.Select(x => !x).ToReactiveCommand();
            UploadCommand.Subscribe(_ => Upload());
            UploadedCount = new ReactiveProperty<int>();
            // Starts at 1 and is reset to 0 at the start of each upload before the totals are
            // summed.
            UploadCount = new ReactiveProperty<int>(1);
        }

        /// <summary>
        /// An async void method, so callers cannot await it. Any exception is caught here, raised
        /// via ErrorEvent, and stops the work for all remaining users.
        /// </summary>
        public async void Upload()
        {
            try
            {
                IsUploading.Value = true;
                UploadCount.Value = 0;
                UploadedCount.Value = 0;
                // Duplicate user ids in the list are processed once, since both loops use
                // Distinct.
                var userIdArray = JArray.Parse(File.ReadAllText(_environmentService.GetUserListPath()));
                // First pass only totals the steps. For a user whose index has 2 responses, 3
                // sounds and 1 log, the total is 1 + 2 + 3×2 + 1 = 10. Each sound counts twice,
                // once for encoding and hashing and once for uploading.
                foreach (string userId in userIdArray.Distinct())
                {
                    var indexObject = JObject.Parse(File.ReadAllText(_environmentService.GetUserIndexPath(userId, _macAddress)));
                    UploadCount.Value += 1;
                    UploadCount.Value += indexObject["responses"]?.Count() ?? 0;
                    UploadCount.Value += (indexObject["sounds"]?.Count() ?? 0) * 2;
                    UploadCount.Value += indexObject["logs"]?.Count() ?? 0;
                }
                foreach (string userId in userIdArray.Distinct())
                {
                    // Re-reads the index rather than reusing the first pass, and later writes it
                    // back with the added hashes.
                    var indexString = File.ReadAllText(_environmentService.GetUserIndexPath(userId, _macAddress));
                    var indexObject = JObject.Parse(indexString);
                    if (indexObject["sounds"] != null)
                    {
                        foreach (var sound in indexObject["sounds"])
                        {
                            string soundPath = System.IO.Path.Combine(_environmentService.GetUserFolder(userId), (string)sound["file"]);
                            string oggPath = soundPath + ".ogg";
                            string temporaryOggPath = oggPath + ".temp";
                            // Encodes only when no Ogg file exists yet. Output goes to a .temp
                            // file first, so the final name appears only after encoding returns.
                            if (!File.Exists(oggPath))
                            {
                                await Core.Utils.OggUtil.EncodeAsync(soundPath, temporaryOggPath);
                                // If the Ogg file appeared during encoding, it is replaced;
                                // otherwise the temp file is renamed into place.
                                if (File.Exists(oggPath))
                                {
                                    File.Replace(temporaryOggPath, oggPath, null);
                                }
                                else
                                {
                                    File.Move(temporaryOggPath, oggPath);
                                }
                            }
                            // Removes any leftover temp file, for example one that remains when
                            // the Ogg already existed.
                            if (File.Exists(temporaryOggPath))
                            {
                                File.Delete(temporaryOggPath);
                            }
                            var hasher = new SHA1CryptoServiceProvider();
                            byte[] hash = hasher.ComputeHash(File.ReadAllBytes(oggPath));
                            // The hash is stored as lowercase hex with no separators, for example
                            // bytes 0A 1B become "0a1b".
                            sound["hash"] = BitConverter.ToString(hash).Replace("-", String.Empty).ToLower();
                            UploadedCount.Value++;
                        }
                    }
                    // The index is saved with the hashes before it is uploaded, and this save
                    // counts as the user's one index step.
                    FileUtil.WriteAllText((_environmentService.GetUserIndexPath(userId, _macAddress)), indexObject.ToString());
                    UploadedCount.Value++;

                    string baseUri = ClientSettings.Default.BaseUrl();
                    var upload = new UploadService(baseUri, _macAddress, _environmentService.GetUserFolder(userId), userId);
                    await upload.UploadIndexAsync(Path.GetFileName(_environmentService.GetUserIndexPath(userId, _macAddress)));
                    Logger.Info("Upload Response");
                    if (indexObject["responses"] != null)
                    {
                        foreach (var response in indexObject["responses"])
                        {
                            await upload.UploadResponseAsync((string)response["file"]);
                            UploadedCount.Value++;
                        }
                    }
                    Logger.Info("Upload Sound");
                    if (indexObject["sounds"] != null)
                    {
                        foreach (var sound in indexObject["sounds"])
                        {
                            await upload.UploadSoundAsync((string)sound["file"]);
                            UploadedCount.Value++;
                        }
                    }
                    Logger.Info("Upload Log");
                    if (indexObject["logs"] != null)
                    {
                        foreach (var log in indexObject["logs"])
                        {
                            await upload.UploadLogAsync((string)log["file"]);
                            UploadedCount.Value++;
                        }
                    }
                }

                // Sent once, after all users have been uploaded without an exception.
                var clientNotify = new ClientNotificationService(ClientSettings.Default.BaseUrl(), _macAddress);
                await clientNotify.NotifyUploadAsync();
                Messenger.Raise(new InformationMessage("Success", "Success", MessageBoxImage.Asterisk, "Info"));
                IsUploading.Value = false;
            }
            catch (Exception ex)
            {
                ErrorEvent?.Invoke(ex);
                IsUploading.Value = false;
            }
        }

        public void Initialize()
        {

        }

        public delegate void ErrorDelegate(Exception e);
    }
}
