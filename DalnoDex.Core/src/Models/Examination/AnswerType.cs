namespace DalnoDex.Core.Models.Examination
{
    /// <summary>
    /// Values of IAnswer.Type (an int in the exam data): 1-3 choices, 4-5 input, 6 sound.
    /// Integer constants, as callers compare them with the int field directly.
    /// </summary>
    public static class AnswerType
    {
        public const int Check = 1;
        public const int MultiCheck = 2;
        public const int ComboBox = 3;
        public const int Text = 4;
        public const int Area = 5;
        public const int AdaptiveCheck = 7;

        /// <summary>
        /// 入力解答（縦書き）
        /// </summary>
        public const int Input = Text;
    }

    /// <summary>
    /// Values of IAnswer.Direction (input and sound answers default to 1)
    /// </summary>
    public static class AnswerDirectionType
    {
        public const int Vertical = 1;
        public const int Horizontal = 2;
    }

    /// <summary>
    /// Values of Question.UseContext
    /// </summary>
    public static class UseContextType
    {
        public const int None = 0;
        public const int Top = 1;
        public const int Context = 2;
        public const int Statement = 3;
    }
}
