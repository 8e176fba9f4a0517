using System.IO;
using DalnoDex.Core.Models.UserData;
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
    }
}
