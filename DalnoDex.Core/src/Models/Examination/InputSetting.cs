/*
 * Settings for a text input field: size, width, maximum length, IME mode and the expected right
 * answer string.
 */
namespace DalnoDex.Core.Models.Examination
{
    public class InputSetting
    {
        public int Size { get; set; }
        public int Width { get; set; }
        public int MaxLength { get; set; }
        public ImeMode ImeMode { get; set; }
        public string RightAnswer { get; set; }
    }
}
