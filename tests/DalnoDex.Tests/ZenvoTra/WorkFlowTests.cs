using System.Collections.Generic;
using Xunit;
using ZenvoTra.Core.Config;
using ZenvoTra.Core.Impls;
using ZenvoTra.Core.Models;

namespace DalnoDex.Tests.ZenvoTra
{
    /// <summary>
    /// This shares the collection with LibParamsTests because both set the static LibParams.
    /// </summary>
    [Collection("LibParams")]
    public class WorkFlowTests
    {
        private static ItemGroup Group(string id, double a, double b)
        {
            var group = new ItemGroup { ItemGroupId = id };
            // Each group holds one item with the id "<group>-1", which Answer relies on.
            group.Items[id + "-1"] = new Item { ItemId = id + "-1", ParamA = a, ParamB = b };
            return group;
        }

        private static WorkFlow Start(string testType, params ItemGroup[] groups)
        {
            var bank = new Dictionary<string, ItemGroup>();
            foreach (var group in groups) bank[group.ItemGroupId] = group;
            LibParams.ItemGroups = new Dictionary<string, Dictionary<string, ItemGroup>> { { testType, bank } };
            // Every bank gets the same single FT group, ft1, which Answer looks up separately.
            LibParams.FtItemGroups = new Dictionary<string, Dictionary<string, ItemGroup>> { { testType, new Dictionary<string, ItemGroup> { { "ft1", Group("ft1", 1, 0) } } } };
            LibParams.BayesSd = 0;
            var workFlow = new WorkFlow();
            // Initialize runs before CatParams is set and before the first Run.
            workFlow.Initialize();
            workFlow.CatParams = new CatParams { TestType = testType, Skill = LibConstants.SkillListening, Part = LibConstants.PartA };
            workFlow.Run();
            return workFlow;
        }

        private static string Next(WorkFlow workFlow)
        {
            return (string)workFlow.CatParams.Result.Info[LibConstants.ResultInfoKeyNextItemGroup];
        }

        private static void Answer(WorkFlow workFlow, int n)
        {
            string groupId = Next(workFlow);
            var groups = groupId == "ft1" ? LibParams.FtItemGroups : LibParams.ItemGroups;
            Item item = groups[workFlow.CatParams.TestType][groupId].Items[groupId + "-1"];
            // FT responses are sent as unscored.
            int u = groupId == "ft1" ? LibConstants.UnscoreTrue : LibConstants.UnscoreFalse;
            workFlow.CatParams.AddToResponses(new Response { ItemGroupId = groupId, ItemId = item.ItemId, N = n, U = u, Item = item });
            workFlow.Run();
        }

        [Fact]
        public void RunPicksTheMostInformativeGroupAndExcludesItNextTime()
        {
            // At the starting theta, "steep" (a 2, b 1.5) is chosen over "near" (a 1, b 1.5), and
            // "far" (b -3) comes last. Once answered, "steep" is excluded and "near" follows.
            var workFlow = Start(LibConstants.TestTypeKentei, Group("far", 1, -3), Group("near", 1, 1.5), Group("steep", 2, 1.5));
            Assert.Equal(LibConstants.ResultStatusSuccess, workFlow.CatParams.Result.Status);
            Assert.Equal("steep", Next(workFlow));
            // Before any answer, theta stays at its default.
            Assert.Equal(CustomConstants.ThetaDefault, workFlow.CatParams.Theta, 4);

            Answer(workFlow, 1);
            Assert.Equal("near", Next(workFlow));
        }

        [Fact]
        public void ThetaMovesUpAfterCorrectAnswersAndDownAfterWrongOnes()
        {
            var workFlow = Start(LibConstants.TestTypeKentei, Group("g1", 1, 1), Group("g2", 1, 2), Group("g3", 1, 1.5));
            Answer(workFlow, 1);
            double up = workFlow.CatParams.Theta;
            Assert.True(up > CustomConstants.ThetaDefault);
            Assert.Equal(up, workFlow.CatParams.ThetaByPart[LibConstants.PartA]);

            Answer(workFlow, 0);
            Assert.True(workFlow.CatParams.Theta < up);
        }

        [Fact]
        public void PartFinishesAfterMaxItemCountAndOneFtItem()
        {
            var groups = new List<ItemGroup>();
            // b runs from -4 to 3, one group per step.
            for (int i = 0; i < 8; i++) groups.Add(Group("g" + i, 1, i - 4));
            var workFlow = Start(LibConstants.TestTypeKentei, groups.ToArray());
            int max = CustomConstants.MaxItemCount[LibConstants.TestTypeKentei][LibConstants.SkillListening + LibConstants.PartA];
            for (int i = 0; i < max; i++) Answer(workFlow, 1);

            Assert.Equal("ft1", Next(workFlow));
            Assert.Equal(LibConstants.QuestionModeFt, workFlow.CatParams.QuestionMode);

            Answer(workFlow, 1);
            Assert.Equal("break>part_finish", workFlow.CatParams.Result.Next);
            Assert.Equal(LibConstants.PartB, workFlow.CatParams.Result.Info[LibConstants.ResultInfoKeyNextPart]);
            // max scored answers plus the FT answer were given, yet the count is max.
            Assert.Equal(max, workFlow.CatParams.Responses.Count);

            // Running again after the part finish keeps part B as next, and it does not pick an
            // excluded group.
            workFlow.Run();
            Assert.DoesNotContain(Next(workFlow), workFlow.CatParams.PastExclusionList);
            Assert.Equal(LibConstants.PartB, workFlow.CatParams.Result.Info[LibConstants.ResultInfoKeyNextPart]);
        }

        [Fact]
        public void RunReportsE001WhenNoGroupIsLeft()
        {
            // The only scored group is used up by the first answer, so the next Run has nothing
            // left to pick.
            var workFlow = Start(LibConstants.TestTypeAssessment, Group("only", 1, 0));
            Answer(workFlow, 1);

            Assert.Equal(LibConstants.ResultStatusError, workFlow.CatParams.Result.Status);
            Assert.Equal("E001", workFlow.CatParams.Result.Info[LibConstants.ErrorCodeKey]);
            Assert.Equal("There is no item to choose.", workFlow.CatParams.Result.Info[LibConstants.ResultInfoKeyMessage]);
        }
    }
}
