/*
 * Defines the shared string and integer vocabulary of the library: test types, skills, parts,
 * unscored markers, the Next values that drive the workflow loop, result status values, result
 * info keys, process bootstrap settings and an error message table. Composite keys are built by
 * plain concatenation with no separator: SkillsParts uses test type plus skill, so "kentei" and
 * "listening" give "kenteilistening". NextKeyDelimiter ">" serves two roles: WorkFlow.Run splits
 * Result.Next on it and stops when the first segment is "break" or "finish", and CatParams joins
 * an item group id and an item id with it, giving "g1>i2".
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZenvoTra.Core.Config
{
    /// <summary>
    /// Static field initializers run in textual order, so Skills and SkillsParts only work because
    /// the strings they read are declared above them; moving either collection higher would read
    /// those fields before assignment and capture nulls. In SkillsParts, kentei speaking has parts
    /// A to D, assessment speaking has A, B and D, assessment writing has only A and B, and every
    /// other pair has A to C. The lists inside are ordinary mutable List instances behind the
    /// read-only dictionary. Unscores puts the true marker (-9) before the false marker (1), and
    /// ErrorMessages holds a single entry, code E001.
    /// </summary>
    public class LibConstants
    {
        /// <summary>
        /// The constructor does nothing; every member is static. ProcessIdDefault (1) is what
        /// WorkFlow.Run substitutes when TargetProcessId is still 0, ProcessSchemasJson names the
        /// resource string that WorkFlow.Initialize deserializes, and QuestionModeMain and
        /// QuestionModeFt are the only modes that CatParams, ItemGroup and LibParams assign.
        /// </summary>
        public LibConstants()
        {
        }

        /**
        * TEST_TYPE_KENTEI
        * test_type键定の定数
        **/
        public static readonly String TestTypeKentei = "kentei";

        /**
        * TEST_TYPE_ASSESSMENT
        * test_type アセスメントの定数
        **/
        public static readonly String TestTypeAssessment = "assessment";

        /**
        * SKILL_LISTENING
        * skill listeningの定数
        **/
        public static readonly String SkillListening = "listening";

        /**
        * SKILL_READING
        * skill readingの定数
        **/
        public static readonly String SkillReading = "reading";

        /**
        * SKILL_SPEAKING
        * skill speakingの定数
        **/
        public static readonly String SkillSpeaking = "speaking";

        /**
        * SKILL_WRITING
        * skill writingの定数
        **/
        public static readonly String SkillWriting = "writing";

        /**
        * SKILLS
        * SKILLの定義配列
        **/
        public static readonly ReadOnlyCollection<String> Skills = new List<String>(){
                SkillListening,
                SkillReading,
                SkillSpeaking,
                SkillWriting,
        }.AsReadOnly();

        /**
        * PART_A
        * PART定義配列
        **/
        public static readonly String PartA = "A";

        /**
        * PART_B
        * PART定義配列
        **/
        public static readonly String PartB = "B";

        /**
        * PART_C
        * PART定義配列
        **/
        public static readonly String PartC = "C";

        /**
        * PART_D
        * PART定義配列
        **/
        public static readonly String PartD = "D";

        /**
        * SKILLS_PARTS
        * SKILL名をキーにPARTの名前の配列
        **/
        public static readonly ReadOnlyDictionary<String, List<String>> SkillsParts = new ReadOnlyDictionary<String, List<String>>(
            new Dictionary<String, List<String>>(){{
                TestTypeKentei + SkillListening,
                new List<String>(){
                    PartA,
                    PartB,
                    PartC
                }},{
                TestTypeKentei + SkillReading,
                new List<String>(){
                    PartA,
                    PartB,
                    PartC
                }},{
                TestTypeKentei + SkillSpeaking,
                new List<String>(){
                    PartA,
                    PartB,
                    PartC,
                    PartD,
                }},{
                TestTypeKentei + SkillWriting,
                new List<String>(){
                    PartA,
                    PartB,
                    PartC,
                }},{
                TestTypeAssessment + SkillListening,
                new List<String>(){
                    PartA,
                    PartB,
                    PartC
                }},{
                TestTypeAssessment + SkillReading,
                new List<String>(){
                    PartA,
                    PartB,
                    PartC
                }},{
                TestTypeAssessment + SkillSpeaking,
                new List<String>(){
                    PartA,
                    PartB,
                    PartD,
                }},{
                TestTypeAssessment + SkillWriting,
                new List<String>(){
                    PartA,
                    PartB,
                }},
        });

        /**
        * UNSCORED_FALSE
        *
        * Response$unscored の Falseのときの定数
        **/
        public static readonly int UnscoreFalse = 1;

        /**
        * UNSCORED_TRUE
        *
        * Response$unscored のTrueのときの定数
        **/
        public static readonly int UnscoreTrue = -9;

        /**
        * UNSCOREDS
        *
        * Response$unscored の定義配列
        **/
        public static readonly ReadOnlyCollection<int> Unscores = new List<int>(){
                UnscoreTrue,
                UnscoreFalse,
        }.AsReadOnly();

        /**
        * NEXT_BREAK
        * 次のプロセスに進まないが、処理は完了した状態
        * Workflow#run() にて使用している定数
        **/
        public static readonly String NextBreak = "break";

        /**
        * NEXT_CHAIN
        * Processの実行結果として返却する config値の定数
        **/
        public static readonly String NextChain = "chain";

        /**
        * NEXT_FINISH
        * もうこれ以上の処理をしないで、処理が完了した状態
        * Workflow#run() にて使用している定数
        **/
        public static readonly String NextFinish = "finish";

        /**
        * NEXT_SUB_FT
        * 逸脱したフローを開始するためのNext
        **/
        public static readonly String NextSubFt = "ft";

        /**
        * NEXT_SUB_RESTART
        * 逸脱したフローを開始するためのNext
        **/
        public static readonly String NextSubRestart = "restart";

        /**
        * NEXT_SUB_TIME_OVER
        * 逸脱したフローを開始するためのNext
        **/
        public static readonly String NextSubTimeOver = "time_over";

        /**
        * NEXT_SUB_PART_FINISH
        * パートが終了したときに使用するNEXT
        **/
        public static readonly String NextSubPartFinish = "part_finish";

        /**
        * NEXT_SUB_SKILL_FINISH
        * パートが終了したときに使用するNEXT
        **/
        public static readonly String NextSubSkillFinish = "skill_finish";

        /**
        * NEXT_KEY_DELIMITER
        * プロセスの実行結果として返却するNextの 値と値の区切り文字
        **/
        public static readonly String NextKeyDelimiter = ">";

        /**
        * RESULT_RESULT_STATUS_SUCCESS
        * Result#status の success を格納した定数
        **/
        public static readonly String ResultStatusSuccess = "success";

        /**
        * RESULT_RESULT_STATUS_ERROR
        * Result#status の error を格納した定数
        **/
        public static readonly String ResultStatusError = "error";

        /**
        * PROCESS_ID_DEFAULT
        * 初回起動時のプロセスのIDのデフォルト
        * indexから起動するCATならプロセスIDの１を初回起動時に使う
        **/
        public static readonly int ProcessIdDefault = 1;

        /**
        * PROCESS_SCHEMAS_JSON
        * プロセス定義を記載したjsonファイル名
        **/
        public static readonly String ProcessSchemasJson = "ProcessSchemas";

        /**
        * QUESTION_MODE_MAIN
        * 項目項目出題モードを示す、main
        **/
        public static readonly String QuestionModeMain = "main";

        /**
        * QUESTION_MODE_FT
        * 項目出題モードを示す、ft
        **/
        public static readonly String QuestionModeFt = "ft";

        /**
        * RESULT_INFO_KEY_NEXT_ITEM_GROUP
        * result_info(infoのハッシュ中のキーで、次に出題するアイテムグループを示す)に使用する定数
        **/
        public static readonly String ResultInfoKeyNextItemGroup = "next_item_group_id";

        /**
        * RESULT_INFO_KEY_NEXT_PART
        * result_info(infoのハッシュ中のキーで、次に出題すべきパートを示す)に使用する定数
        **/
        public static readonly String ResultInfoKeyNextPart = "next_part";

        /**
        * RESULT_INFO_KEY_MESSAGE
        * result_info(infoのハッシュ中のキーで、エラーを示すメッセージ)に使用する定数
        **/
        public static readonly String ResultInfoKeyMessage = "message";

        /**
        * ERROR_CODE_KEY
        * errorに含めるerror_codeのキーの定数
        **/
        public static readonly String ErrorCodeKey = "error_code";

        /**
        * ERROR_MESSAGE
        * 各errorのデフォルト
        **/
        public static readonly ReadOnlyDictionary<String, String> ErrorMessages = new ReadOnlyDictionary<string, string>(
            new Dictionary<String, String>(){
                {
                    "E001",
                    "There is no item to choose."
                }
            }
        );
    }
}
