/*
 * Holds dialog text settings as public mutable fields: title, message, flags, button labels and
 * width, an icon, and an integer opacity.
 */
namespace DalnoDex.Core.Models.Setting
{
    public class DialogTextSetting
    {
        public string title;
        public string message;
        public string flags;
        public string button_width;
        public string yes_label;
        public string no_label;
        public string ok_label;
        public string cancel_label;
        public string icon;
        public int opacity;
    }
}
