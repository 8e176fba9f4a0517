using System.Collections.Generic;
using System.Linq;
using DalnoDex.Common.ViewModels;
using DalnoDex.Core.Models;
using Xunit;

namespace DalnoDex.Tests.Common
{
    /// <summary>
    /// The exam memo (ModernTextArea) keeps its marker colours through ModernTextAreaViewModel:
    /// a pen over part of a mark splits it, and typing and replace-all move the marks with the text.
    /// </summary>
    public class ExamMemoTests
    {
        private static string Marks(ModernTextAreaViewModel vm) =>
            string.Join(" ", vm.CustomHighlights.OrderBy(h => h.Start).Select(h => $"{h.Start}+{h.Length}{h.ColorHex}"));

        [Fact]
        public void MarksSplitUnderANewPenAndFollowTypingAndReplaceAll()
        {
            // Text "0123456789", marked red, then blue over "45", then "567" cleared.
            var vm = new ModernTextAreaViewModel { CustomHighlights = new List<TextHighlightInfo>() };
            vm.AddHighlight(0, 10, "R");
            vm.ReplaceHighlight(4, 2, "B");
            Assert.Equal("0+4R 4+2B 6+4R", Marks(vm));
            vm.ClearHighlightsInRange(5, 3);
            Assert.Equal("0+4R 4+1B 8+2R", Marks(vm));

            // Typing "xy" at 2 gives "01xy23456789".
            vm.AdjustHighlights(2, 2, 0);
            Assert.Equal("0+6R 6+1B 10+2R", Marks(vm));

            // Replace all "XY" (any case) by "z", the marks corrected as ModernTextArea does.
            var text = "01xy23456789";
            vm.PerformSearch(text, "XY");
            Assert.Equal("01z23456789", vm.ExecuteReplaceAll(text, "XY", "z"));
            foreach (var index in vm.MatchIndices.AsEnumerable().Reverse())
                vm.AdjustHighlights(index, 1, 2);
            Assert.Equal("0+5R 5+1B 9+2R", Marks(vm));
        }
    }
}
