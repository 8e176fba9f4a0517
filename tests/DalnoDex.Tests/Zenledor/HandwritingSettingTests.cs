/*
 * Tests how BralaRelUserService stores the handwriting settings file of each user, inside a
 * throwaway product folder named with a fresh GUID. One test saves through a service built with a
 * null key and reads through one built with a key, checking that both values come through. The
 * other test holds the save's temporary file open and checks that the failure reaches the caller
 * within a time limit. Each test deletes the parent of the product folder in finally.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using DalnoDex.Common.Utils;
using DalnoDex.Common.VerticalTypeset.Models;
using DalnoDex.Common.VerticalTypeset.Services;
using DalnoDex.Common.VerticalTypeset.Utils;
using DalnoDex.Core.Services.Environment;
using Xunit;

namespace DalnoDex.Tests.Zenledor
{
    public class HandwritingSettingTests
    {
        /// <summary>
        /// The settings screen saves hand and input method with no key (each change saves again);
        /// the exam part reads them through the service that holds the menu's key.
        /// </summary>
        [Fact]
        public void SettingSavedOnTheSettingsScreenReachesTheExam()
        {
            var env = new WindowsEnvironmentService("ZenledorTest" + Guid.NewGuid().ToString("N"), "Zenledor") { BaseUrl = "http://127.0.0.1:1/api" };
            try
            {
                var screen = new BralaRelUserService(env, "u1", "mac", null);
                // A user with no saved file reads back Righty.
                Assert.Equal(DominantHandType.Righty, screen.LoadBralaRelUserSetting().DominantHandType);
                var setting = screen.LoadBralaRelUserSetting();
                setting.DominantHandType = DominantHandType.Lefty;
                screen.SaveBralaRelUserSetting(setting);
                setting.InputMethodType = InputMethodType.Kana;
                // The same object is saved a second time, so the file must keep the earlier Lefty
                // change as well as Kana.
                screen.SaveBralaRelUserSetting(setting);

                // A second service built with a key reads the file that the keyless one wrote.
                var read = new BralaRelUserService(env, "u1", "mac", "menu-key").LoadBralaRelUserSetting();
                Assert.Equal(DominantHandType.Lefty, read.DominantHandType);
                Assert.Equal(InputMethodType.Kana, read.InputMethodType);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(env.GetProductFolder()), true);
            }
        }

        /// <summary>
        /// A save that keeps failing (its temporary file held open elsewhere) is reported to the
        /// caller instead of being retried without end.
        /// </summary>
        [Fact]
        public void SaveThatKeepsFailingIsReportedToTheCaller()
        {
            var env = new WindowsEnvironmentService("ZenledorTest" + Guid.NewGuid().ToString("N"), "Zenledor") { BaseUrl = "http://127.0.0.1:1/api" };
            try
            {
                var service = new BralaRelUserService(env, "u1", "mac", null);
                var path = service.GetBralaRelUserSettingPath("u1", "mac");
                // Opening path plus .tmp for writing with FileShare.None blocks any other open of
                // that file while the block lasts.
                using (new FileStream(path + ".tmp", FileMode.Create, FileAccess.Write, FileShare.None))
                {
                    // The save runs on another task, so a hang shows up as a timeout instead of
                    // stalling the test.
                    var save = Task.Run(() => service.SaveBralaRelUserSetting(new BralaRelUserSetting()));
                    // ContinueWith completes whether the save succeeds or fails, so Wait itself
                    // never throws and only the ten-second limit is checked.
                    Assert.True(save.ContinueWith(_ => { }).Wait(TimeSpan.FromSeconds(10)), "the save never returned");
                    // The fault arrives wrapped in AggregateException, and any IOException subtype
                    // passes. A save that succeeds leaves Exception null and fails this assert.
                    Assert.IsAssignableFrom<IOException>(save.Exception?.InnerException);
                }
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(env.GetProductFolder()), true);
            }
        }
    }
}
