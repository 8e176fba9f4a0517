/*
 * Adjusts and inspects a menu's examination list: one method inserts a microphone-adjustment entry
 * at the front, and the other reports whether any entry's Skill contains "S".
 */
using DalnoDex.Core.Models.Menu;
using DalnoDex.Core.Services.Application;

namespace DalnoDex.Core.Utils;

public class ExaminationListFactory
{
    public static void InsertAdjustMicrophone(MenuResponse menuResponse)
    {
        menuResponse.ExaminationList.Insert(0, new ExaminationListItem
        {
            ExaminationName = ResourceService.Current.GetString("MenuView_Label_AdjustMicrophone"),
            TakeExamStatus = ExaminationItemStatus.NotStart,
            ReservationId = "0",
            Skill = "A"
        });
    }

    public static bool HasSpeakingExamination(MenuResponse menuResponse)
    {
        foreach (var e in menuResponse.ExaminationList)
        {
            // Contains is case-sensitive, so "s" does not count, and a null Skill throws.
            if (e.Skill.Contains("S"))
            {
                return true;
            }
        }

        return false;
    }
}
