using System;
using System.IO;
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
                Assert.Equal(DominantHandType.Righty, screen.LoadBralaRelUserSetting().DominantHandType);
                var setting = screen.LoadBralaRelUserSetting();
                setting.DominantHandType = DominantHandType.Lefty;
                screen.SaveBralaRelUserSetting(setting);
                setting.InputMethodType = InputMethodType.Kana;
                screen.SaveBralaRelUserSetting(setting);

                var read = new BralaRelUserService(env, "u1", "mac", "menu-key").LoadBralaRelUserSetting();
                Assert.Equal(DominantHandType.Lefty, read.DominantHandType);
                Assert.Equal(InputMethodType.Kana, read.InputMethodType);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(env.GetProductFolder()), true);
            }
        }
    }
}
