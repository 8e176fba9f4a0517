/*
 * Maps a dialog type to a text key by its integer value; value 0 yields null, and values outside
 * 0–6 throw IndexOutOfRangeException.
 */
namespace DalnoDex.Core.Domains.Dialog
{
    public static class ExaminationDialogTypeExt
    {
        public static string DisplayName(this ExaminationDialogType dialogType)
        {
            string[] names = { null, "no_answer", "move_next_finish", "demo_finish", "finish", "require_answer", "suspend" };
            return names[(int)dialogType];
        }
    }
}
