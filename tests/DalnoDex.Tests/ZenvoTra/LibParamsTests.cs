using System.Collections.Generic;
using Xunit;
using ZenvoTra.Core.Config;
using ZenvoTra.Core.Models;

namespace DalnoDex.Tests.ZenvoTra
{
    /// <summary>
    /// Tests in the same collection never run in parallel. This matters because they all set the
    /// static LibParams.
    /// </summary>
    [Collection("LibParams")]
    public class LibParamsTests
    {
        [Fact]
        public void SortItemGroupsMarksGroupsListedAsFtUnderAnyTestType()
        {
            var main = new ItemGroup { ItemGroupId = "g1", QuestionMode = LibConstants.QuestionModeMain };
            var other = new ItemGroup { ItemGroupId = "g2", QuestionMode = LibConstants.QuestionModeMain };
            var ft = new ItemGroup { ItemGroupId = "g1" };
            LibParams.ItemGroups = new Dictionary<string, Dictionary<string, ItemGroup>>
            {
                { "kentei", new Dictionary<string, ItemGroup> { { "g1", main }, { "g2", other } } }
            };
            LibParams.FtItemGroups = new Dictionary<string, Dictionary<string, ItemGroup>>
            {
                { "assessment", new Dictionary<string, ItemGroup> { { "g1", ft } } }
            };

            // g1 is FT under "assessment" but main under "kentei", and it is still marked. The FT
            // lookup goes by group id across test types.
            LibParams.SortItemGroups();

            Assert.Equal(LibConstants.QuestionModeFt, ft.QuestionMode);
            Assert.Equal(LibConstants.QuestionModeFt, main.QuestionMode);
            Assert.Equal(LibConstants.QuestionModeMain, other.QuestionMode);
        }
    }
}
