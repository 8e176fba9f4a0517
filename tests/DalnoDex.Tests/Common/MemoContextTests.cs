/*
 * Checks how GuideMultiContext.CreateMemoContexts labels the memo contexts it builds for the tabs
 * of a multi-tab GuideSetting. The Tabs helper makes the setting. The test calls the factory three
 * times over equal content with one shared ink map, then compares labels across the results.
 */
using System.Collections.Generic;
using DalnoDex.Common.Models;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Setting;
using Xunit;

namespace DalnoDex.Tests.Common
{
    /// <summary>
    /// Each guide or comment tab stores its memo in the logic's maps under its own label, and
    /// finds it again when the same content is shown.
    /// </summary>
    public class MemoContextTests
    {
        private static GuideSetting Tabs(params string[] values)
        {
            // Each value becomes one tab holding a single text statement, so equal values give
            // tabs with equal content.
            var tabs = new List<GuideSetting>();
            foreach (var v in values)
                tabs.Add(new GuideSetting { Items = new[] { new Statement(0, StatementType.Text, v) } });
            return new GuideSetting { MultiList = tabs };
        }

        [Fact]
        public void TabsGetDistinctLabelsThatAreStableForTheSameContent()
        {
            var ink = new Dictionary<string, byte[]>();
            var comments = GuideMultiContext.CreateMemoContexts(Tabs("a", "a"), ink, null, true, 3);
            var again = GuideMultiContext.CreateMemoContexts(Tabs("a", "a"), ink, null, true, 3);
            var guides = GuideMultiContext.CreateMemoContexts(Tabs("a", "a"), ink, null, false, 3);

            // Two tabs with the same text still get different labels.
            Assert.NotEqual(comments[0].MemoLabel, comments[1].MemoLabel);
            Assert.Equal(comments[1].MemoLabel, again[1].MemoLabel);
            // The boolean flag takes part in the label.
            Assert.NotEqual(comments[0].MemoLabel, guides[0].MemoLabel);
            // The context holds the caller's dictionary itself, not a copy.
            Assert.Same(ink, comments[1].InkDataMap);
            // A null setting gives an empty list rather than an exception.
            Assert.Empty(GuideMultiContext.CreateMemoContexts(null, ink, null, true, 3));
        }
    }
}
