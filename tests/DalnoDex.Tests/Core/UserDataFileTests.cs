using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using DalnoDex.Core.Clients;
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Models.UserData;
using DalnoDex.Core.Models.UserResponse;
using DalnoDex.Core.Services.Environment;
using DalnoDex.Core.Services.Users;
using DalnoDex.Core.Utils;
using DalnoDex.Core.Utils.Json;
using Xunit;

namespace DalnoDex.Tests.Core
{
    public class UserDataFileTests
    {
        private class Reader : UserAggregateService
        {
            public Reader(string commonKey) : base(null, "u1", "mac", commonKey) { }
            public string Read(string path) => ReadOrDecrypt(path);
        }

        [Fact]
        public void EncryptedWriteIsReadBackByUserAggregateService()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "u1-response");
            var json = CoreJsonConverter.SerializeObject(new UserAggregateData { UserId = "u1", Skill = "R", UserDataList = new() { new UserData { RemainTime = 42 } } });
            FileUtil.WriteAllText(path, json, "key");

            Assert.DoesNotContain("\"u1\"", File.ReadAllText(path));
            var read = CoreJsonConverter.DeserializeObject<UserAggregateData>(new Reader("key").Read(path));
            Assert.Equal(42, read.UserDataList[0].RemainTime);
            Directory.Delete(Path.GetDirectoryName(path), true);
        }

        /// <summary>
        /// Saving the answers of a user whose index has no list yet records the file in the index.
        /// </summary>
        [Fact]
        public void SavedResponseIsRecordedInAFreshUserIndex()
        {
            var env = new WindowsEnvironmentService("CoreTest" + Guid.NewGuid().ToString("N"), "Core") { BaseUrl = "http://127.0.0.1:1/api" };
            try
            {
                var user = new LocalCbtClient(env, "key").User("u1", "mac");
                user.Response(new ExaminationListItem { ReservationId = "r1", Skill = "R" }).Save(new UserAggregateData { UserId = "u1", UserDataList = new() });

                var entry = Assert.Single(user.UserIndex().Load().Responses);
                Assert.Equal(Path.GetFileName(env.GetUserResponsePath("u1", "R", "mac", "r1")), entry.File);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(env.GetProductFolder()), true);
            }
        }

        /// <summary>
        /// A settings file that can never be written (a folder stands at its path) makes the save
        /// fail instead of retrying forever.
        /// </summary>
        [Fact]
        public async Task UserSettingThatCannotBeWrittenFailsInsteadOfRetryingForever()
        {
            var env = new WindowsEnvironmentService("CoreTest" + Guid.NewGuid().ToString("N"), "Core") { BaseUrl = "http://127.0.0.1:1/api" };
            try
            {
                Directory.CreateDirectory(env.GetUserSettingPath("u1", "mac"));

                var save = Task.Run(() => new UserService(env, "u1", "mac").SaveUserSetting(new UserSetting()));

                Assert.Same(save, await Task.WhenAny(save, Task.Delay(10000)));
                await Assert.ThrowsAsync<IOException>(() => save);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(env.GetProductFolder()), true);
            }
        }

        /// <summary>
        /// A null entry in a saved answer list is read back as null (ResponseFactory then creates
        /// the missing response) instead of failing the whole read.
        /// </summary>
        [Fact]
        public void NullAnswerInSavedResponsesIsReadBackAsNull()
        {
            var read = CoreJsonConverter.DeserializeObject<List<IUserResponse>>("[null]");
            Assert.Null(Assert.Single(read));
        }
    }
}
