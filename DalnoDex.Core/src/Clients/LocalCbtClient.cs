/*
 * Reads and writes the exam data and user answer files kept on the local machine. LocalCbtClient
 * holds the environment service, which supplies every path, and the common key; LocalData and
 * LocalUser are created from it and reach both through LocalServiceBase. LocalData loads an exam's
 * index, setting and group files, each stored as a DataResponse envelope that is decrypted before
 * its Data is deserialized. LocalUser keeps the local list of user ids and hands out
 * LocalUserResponse, which loads, saves and backs up one user's answer file for one reservation
 * and records saved or copied files in the user index.
 */
using DalnoDex.Core.Models.Index;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Models.Setting;
using DalnoDex.Core.Models.UserData;
using DalnoDex.Core.Repositories;
using DalnoDex.Core.Services.Environment;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DalnoDex.Core.Exceptions;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using Newtonsoft.Json.Linq;

namespace DalnoDex.Core.Clients
{
    public class LocalCbtClient
    {
        public IEnvironmentService EnvironmentService { get; }
        public string CommonKey { get; }

        public LocalCbtClient(IEnvironmentService environmentService, string commonKey)
        {
            EnvironmentService = environmentService;
            CommonKey = commonKey;
        }

        public LocalData Data(ExaminationListItem item)
        {
            return new LocalData(this, item);
        }

        public LocalUser User(string userId, string macAddress)
        {
            return new LocalUser(this, userId, macAddress);
        }

        /// <summary>
        /// True as soon as the disable-update file exists at the environment's path; its contents
        /// are not read.
        /// </summary>
        public bool DisableUpdate => File.Exists(EnvironmentService.GetDisableUpdateFilePath());
    }

    public abstract class LocalServiceBase
    {
        public LocalCbtClient Client { get; }

        protected LocalServiceBase(LocalCbtClient client)
        {
            Client = client;
        }
    }

    public class LocalData : LocalServiceBase
    {
        public ExaminationListItem Item { get; }
        /// <summary>
        /// The item's path doubles as the folder name under the data folder, so it selects all
        /// local files of this exam.
        /// </summary>
        public string Name => Item.Path;

        public LocalData(LocalCbtClient client, ExaminationListItem item) : base(client)
        {
            Item = item;
        }

        public IExaminationRepository DataIndexRepository()
        {
            return new FileExaminationRepository(Client.EnvironmentService.GetDataIndexPath(Name));
        }

        /// <summary>
        /// With test set, the stored text is deserialized directly as a DataIndex and no decryption
        /// is done; otherwise it is read as an envelope and decrypted with the common key first.
        /// </summary>
        public DataIndex DataIndex(bool test = false)
        {
            var json = DataIndexRepository().Load();
            var dataResponse = CoreJsonConverter.DeserializeObject<DataResponse>(json);
            if (test)
            {
                return CoreJsonConverter.DeserializeObject<DataIndex>(json);
            }
            dataResponse.DecryptAndValidate(Client.CommonKey);
            return CoreJsonConverter.DeserializeObject<DataIndex>(dataResponse.Data);
        }

        public IExaminationRepository DataSettingRepository()
        {
            return new FileExaminationRepository(Client.EnvironmentService.GetDataSettingPath(Name));
        }

        /// <summary>
        /// Same test switch as DataIndex: test reads the stored text as plain DataSetting,
        /// otherwise the envelope is decrypted with the common key.
        /// </summary>
        public DataSetting DataSetting(bool test = false)
        {
            var json = DataSettingRepository().Load();
            var dataResponse = CoreJsonConverter.DeserializeObject<DataResponse>(json);
            if (test)
            {
                return CoreJsonConverter.DeserializeObject<DataSetting>(json);
            }
            dataResponse.DecryptAndValidate(Client.CommonKey);
            return CoreJsonConverter.DeserializeObject<DataSetting>(dataResponse.Data);
        }

        /// <summary>
        /// Like DataSetting but with no test path, and the caller chooses the type the decrypted
        /// data is read into.
        /// </summary>
        public T DataSetting<T>()
        {
            var setting = DataSettingRepository();            
            var dataResponse = CoreJsonConverter.DeserializeObject<DataResponse>(setting.Load());
            dataResponse.DecryptAndValidate(Client.CommonKey);
            return CoreJsonConverter.DeserializeObject<T>(dataResponse.Data);
        }

        public IExaminationRepository DataPartedRepository(string groupStatementId)
        {
            return new FileExaminationRepository(Client.EnvironmentService.GetDataPartedPath(Name,groupStatementId));
        }

        /// <summary>
        /// A null menuCommonKey means the file is plain and read directly as DataParted; any other
        /// key is used to decrypt the envelope.
        /// </summary>
        public DataParted DataParted(string groupStatementId, string menuCommonKey)
        {
            var json = DataPartedRepository(groupStatementId).Load();
            var dataResponse = CoreJsonConverter.DeserializeObject<DataResponse>(json);
            if (menuCommonKey == null)
            {
                return CoreJsonConverter.DeserializeObject<DataParted>(json);
            }
            dataResponse.DecryptAndValidate(menuCommonKey);
            return CoreJsonConverter.DeserializeObject<DataParted>(dataResponse.Data);
        }

        public void Delete()
        {
            // Removes the exam's whole folder, contents included; nothing happens if it is
            // missing.
            var path = Path.Combine(Client.EnvironmentService.GetDataFolder(), Name);
            if (Directory.Exists(path))
            {
                Directory.Delete(path, true);
            }
        }
    }

    public class LocalUser : LocalServiceBase
    {
        public string UserId { get; }
        public string MacAddress { get; }   
        public LocalUser(LocalCbtClient client, string userId, string macAddress) : base(client)
        {
            UserId = userId;
            MacAddress = macAddress;
        }

        public LocalUserResponse Response(ExaminationListItem item)
        {
            return new LocalUserResponse(this, item);
        }

        public LocalUserUserIndex UserIndex()
        {
            return new LocalUserUserIndex(this);
        }

        public LocalUserSuccess Success()
        {
            return new LocalUserSuccess(this);
        }

        /// <summary>
        /// Adds UserId to the JSON array of user ids at the user list path, starting a new list
        /// when the file is absent. An id already present leaves the file untouched, so the list
        /// holds no duplicates. Any failure, such as text that is not a JSON array, is rethrown as
        /// a CbtException of type CantUpdateUserList.
        /// </summary>
        public void Add()
        {
            try
            {
                var path = Client.EnvironmentService.GetUserListPath();
                var userIdList = new List<string>();
                if (FileUtil.Exists(path))
                {
                    userIdList = JArray.Parse(FileUtil.ReadAllText(path)).Values<string>().ToList();
                }
                if (userIdList.Contains(UserId))
                {
                    return;
                }
                userIdList.Add(UserId);
                FileUtil.WriteAllText(path, JArray.FromObject(userIdList).ToString());
            }
            catch(Exception e)
            {
                throw new CbtException(CbtExceptionType.CantUpdateUserList, e);
            }
        }
    }

    public class LocalUserResponse : LocalServiceBase
    {
        public LocalUser LocalUser { get; }
        public ExaminationListItem Item { get; }
        public LocalUserResponse(LocalUser localUser, ExaminationListItem item) : base(localUser.Client)
        {
            LocalUser = localUser;
            Item = item;
        }

        public UserAggregateData Load()
        {
            return Load<UserAggregateData>();
        }

        /// <summary>
        /// The answer file is keyed by user id, skill, MAC address and reservation id. A missing
        /// file gives default (null for class types) instead of an error; a file that exists but
        /// cannot be read, decrypted or deserialized raises a CbtException of type
        /// CantReadUserData.
        /// </summary>
        public T Load<T>()
        {
            var path = Client.EnvironmentService.GetUserResponsePath(LocalUser.UserId, Item.Skill, LocalUser.MacAddress, Item.ReservationId);
            if (!FileUtil.Exists(path))
            {
                return default;
            }
            try
            {
                var dataResponse = CoreJsonConverter.DeserializeObject<DataResponse>(FileUtil.ReadAllText(path));
                dataResponse.DecryptAndValidate(Client.CommonKey);
                return CoreJsonConverter.DeserializeObject<T>(dataResponse.Data);
            }
            catch (Exception e)
            {
                throw new CbtException(CbtExceptionType.CantReadUserData, e);
            }
        }

        /// <summary>
        /// Stamps UpdatedAt, writes the JSON with the common key, and then records the file in the
        /// user index with an upper-case SHA-1 hash taken over the serialized JSON text.
        /// </summary>
        public void Save(UserAggregateData userAggregateData)
        {
            userAggregateData.UpdatedAt = DateTime.Now;
            var json = CoreJsonConverter.SerializeObject(userAggregateData);
            var path = Client.EnvironmentService.GetUserResponsePath(LocalUser.UserId, Item.Skill, LocalUser.MacAddress, Item.ReservationId);
            FileUtil.WriteAllText(path, json, Client.CommonKey);

            var fileHash = HashUtil.Sha1Digest(json).ToUpper();
            LocalUser.UserIndex().AddResponse(path, fileHash);
            Logger.Success();
        }

        /// <summary>
        /// Picks the answer data to resume with. When the exam has started, or isInstraction is
        /// set, the local file is tried first and the server copy in Item.Response second. With
        /// isInstraction the result is then always a fresh record that keeps only the start and
        /// finish flags and times of what was found, so earlier answers are dropped. Otherwise a
        /// fresh record is built only when nothing was found; for example, a not-yet-started exam
        /// without isInstraction never reads the local file and always returns a fresh record.
        /// </summary>
        public UserAggregateData LoadWithLocalAndRemote(bool isInstraction)
        {
            UserAggregateData userAggregateData = null;

            //予告事前資料 または、本試験資料
            if (Item.TakeExamStatus != ExaminationItemStatus.NotStart || isInstraction)
            {
                userAggregateData = Load();
                if (userAggregateData != null)
                {
                    Logger.Info($"LoadUserAggregateData=Local", name: "LoadWithLocalAndRemote");
                }
                if (userAggregateData == null && Item.Response != null)
                {
                    var dataResponse = CoreJsonConverter.DeserializeObject<DataResponse>(Item.Response);
                    dataResponse.DecryptAndValidate(Client.CommonKey);
                    userAggregateData = CoreJsonConverter.DeserializeObject<UserAggregateData>(dataResponse.Data);
                    // The server copy takes this machine's MAC address in place of whatever
                    // address it held.
                    userAggregateData.MacAddress = LocalUser.MacAddress;
                    Logger.Info($"LoadUserData=Server", name: "LoadWithLocalAndRemote");
                }
            }

            //予告事前資料(強制実施)
            if (isInstraction)
            {
                var old = userAggregateData;
                userAggregateData = new UserAggregateData
                {
                    UserDataList = new List<UserData>(),
                    Skill = Item.Skill,
                    UserId = LocalUser.UserId,
                    MacAddress = LocalUser.MacAddress,
                    ReservationId = Item.ReservationId,
                    CreatedAt = DateTime.Now,
                    UpdatedAt = DateTime.Now,
                };
                // Only progress markers are carried over; UserDataList stays empty.
                if (old != null)
                {
                    userAggregateData.IsStart = old.IsStart;
                    userAggregateData.IsFinish = old.IsFinish;
                    userAggregateData.StartedAt = old.StartedAt;
                    userAggregateData.FinishedAt = old.FinishedAt;
                }
            }
            //本試験資料（初回）
            else if (userAggregateData == null)
            {
                userAggregateData = new UserAggregateData
                {
                    UserDataList = new List<UserData>(),
                    Skill = Item.Skill,
                    UserId = LocalUser.UserId,
                    MacAddress = LocalUser.MacAddress,
                    ReservationId = Item.ReservationId,
                    CreatedAt = DateTime.Now,
                    UpdatedAt = DateTime.Now,
                };
            }


            // For a not-yet-started exam whose local answer file still loads, that file is copied
            // aside; skills "A" and "E" skip this. Load reads the file again here, so a file that
            // exists but cannot be loaded throws CantReadUserData at this point.
            if (Item.TakeExamStatus == ExaminationItemStatus.NotStart && Load() != null && Item.Skill != "A" && Item.Skill != "E")
            {
                Backup();
            }
            return userAggregateData;
        }

        public void Backup()
        {
            var source = Client.EnvironmentService.GetUserResponsePath(LocalUser.UserId, Item.Skill, LocalUser.MacAddress, Item.ReservationId);
            // Nothing to back up when there is no answer file.
            if (!FileUtil.Exists(source))
            {
                return;
            }
            // Backups take the first free name from suffix -2 upward, e.g. with answers-2 and
            // answers-3 present the copy becomes answers-4, so the search skips every existing
            // backup.
            var count = 2;
            string path;
            while (true)
            {
                path = source + "-" + count;
                if (!FileUtil.Exists(path))
                {
                    break;
                }
                count++;
            }
            File.Copy(source, path, true);
            // The backup is recorded in the user index without a hash, unlike Save.
            LocalUser.UserIndex().AddResponse(path);
            Logger.Success();
        }
    }
}
