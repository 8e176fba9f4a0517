using System;
using System.IO;
using DalnoDex.Core.Domains.Dialog;
using DalnoDex.Core.Models.Setting;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DalnoDex.Tests.Zenledor
{
    public class DefaultTextTests
    {
        /// <summary>
        /// Zenledor builds each part's Setting over VerticalTypeset's default texts (Text_bralarel):
        /// the exam's confirm dialog shows only a mode it finds in Text.dialog (no dialog, no way to
        /// confirm the finish), and the font-size list is taken by index.
        /// </summary>
        [Fact]
        public void DefaultTextsHoldEveryDialogAndFiveFontSizes()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "DalnoDex.sln"))) dir = dir.Parent;
            var json = File.ReadAllText(Path.Combine(dir.FullName, "DalnoDex.Common.VerticalTypeset", "src", "Resources", "Text_bralarel.json"));

            var setting = new Setting(JToken.Parse(@"{""exam"":{""mode"":0,""time"":600,""mark_mode"":0,""auto_next"":0,""font_size"":16},""finish"":{},""text"":{""button"":{""move_next"":""next""}}}"), json);

            foreach (var type in new[] { ExaminationDialogType.NoAnswer, ExaminationDialogType.MoveNextFinish, ExaminationDialogType.DemoFinish,
                ExaminationDialogType.Finish, ExaminationDialogType.RequireAnswer, ExaminationDialogType.Suspend })
            {
                Assert.NotNull(setting.Text.dialog[type.DisplayName()].flags);
            }
            Assert.Equal(5, setting.Text.label.font_sizes.Count);
            Assert.Equal("next", setting.Text.button.move_next);
            Assert.NotNull(setting.Text.button.finish_exam);
            Assert.NotNull(setting.Text.statement.StatementHeader.Single);
        }
    }
}
