/*
 * Builds exam settings from a dynamic exam object, copying required fields through direct casts
 * and giving optional fields a default when they are null. Integer flags become booleans by
 * comparing them with 1, except auto-next, which compares with 2. FontSizeIndex turns the stored
 * font size into a position from 0 to 4.
 */
using System.Collections.Generic;
using DalnoDex.Core.Domains.Timer;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Utils;

namespace DalnoDex.Core.Models.Setting;

public class ExamSetting
{
    public string Name;
    public string Logo;
    public int LowerTimeLimit { get; set; }
    public TimerMode TimerMode;
    public int TotalLimitTime;

    public bool IsExplanationAudioControl { get; private set; }

    public bool IsStartupShowable { get; set; }
    public bool IsFinishShowable { get; set; }

    public bool IsSound { get; private set; }

    public int AutoNext { get; set; }
    /// <summary>
    /// Only the value 2 turns auto-next on, so 0 and 1 both leave it off.
    /// </summary>
    public bool IsAutoNext => AutoNext == 2;

    public List<Statement> Messages { get; private set; }
    public List<Statement> ResumeMessages { get; private set; }

    public int ButtonDisableTime;

    public MarkMode MarkMode { get; }
    public uint FontSize { get; }

    /// <summary>
    /// Maps sizes 12, 14, 16, 18 and 20 to indexes 0 to 4, so 16 gives 2. Any other size throws on
    /// every read of this property, not when the object is built.
    /// </summary>
    public int FontSizeIndex => FontSize switch
    {
        12 => 0,
        14 => 1,
        16 => 2,
        18 => 3,
        20 => 4,
        _ => throw new System.ArgumentOutOfRangeException()
    };
    public int NoAnswerAlert;
    public bool HasNoAnswerAlert => NoAnswerAlert == 1;

    /// <summary>
    /// 試験設定のコンストラクタ
    /// </summary>
    public ExamSetting(dynamic exam)
    {
        Name = exam.name;
        TimerMode = (TimerMode)exam.mode;
        TotalLimitTime = (int)exam.time;
        LowerTimeLimit = exam.lower_time_limit != null ? (int)exam.lower_time_limit : 0;
        // When button_disable_time is absent, the default is 1000.
        ButtonDisableTime = exam["button_disable_time"] != null ? (int)exam["button_disable_time"] : 1000;
        Messages = ExaminationParser.ParseList<Statement, object>(exam.messages);
        ResumeMessages = ExaminationParser.ParseList<Statement, object>(exam.resume_messages);
        MarkMode = (MarkMode)exam.mark_mode;
        AutoNext = (int)exam.auto_next;
        FontSize = (uint)exam.font_size;
        NoAnswerAlert = exam.no_answer_alert != null ? (int)exam.no_answer_alert : 0;
        Logo = exam.logo != null ? (string)exam.logo : null;
        IsExplanationAudioControl = exam.explanation_audio_control != null ? exam.explanation_audio_control == 1 : false;
        IsStartupShowable = exam.show_startup != null ? exam.show_startup == 1 : false;
        IsSound = exam.sound != null && exam.sound == 1;
        // Unlike the startup screen, the finish screen is shown when show_finish is absent.
        IsFinishShowable = exam.show_finish != null ? exam.show_finish == 1 : true;
    }
}
