/*
 * Holds the mutable state of one test session that every process reads and writes: the current
 * test type, skill, part and question mode, ability estimates, collected responses, and lists of
 * item groups or items already given. Two kinds of list coexist: exclusion lists store bare item
 * group ids and are checked by IsExcluded, while used lists store "groupId>itemId" strings built
 * with NextKeyDelimiter. AddToExclusionList and AddToResponses route each entry by questionMode
 * and isTimeOver, so those two must be set before calling. Properties expose the live collections,
 * not copies, so changes made through a getter are seen by every holder.
 */
using System;
using System.Collections.Generic;
using ZenvoTra.Core.Config;

namespace ZenvoTra.Core.Models
{
    /**
     * パラメタ格納クラス
     **/
    public class CatParams
    {

        /// <summary>
        /// Starts as an empty Result whose Next is null; a process must set Next before
        /// Process.After looks it up.
        /// </summary>
        private Result result = new Result(); //result
        /// <summary>
        /// Only IsExcluded reads this list in this class, and nothing here adds to it, so it is
        /// filled through its property.
        /// </summary>
        private List<string> pastExclusionList = new List<string>();//exclusion_list
        private List<string> exclusionList = new List<string>();//exclusion_list
        /// <summary>
        /// Used lists hold "groupId&gt;itemId" strings, so group "g1" with item "i2" gives
        /// "g1&gt;i2"; IsExcluded does not consult them.
        /// </summary>
        private List<string> usedList = new List<string>();//used_list
        private List<string> timeOverExclusionList = new List<string>();//time_over_exclusion_list
        private List<string> partUsedList = new List<string>();//part_used_list
        /// <summary>
        /// Filled only in main mode while isTimeOver is true; usedList and partUsedList are skipped
        /// in that case.
        /// </summary>
        private List<string> partTimeOverUsedList = new List<string>();//part_time_over_used_list
        private List<string> ftExclusionList = new List<string>();//ft_exclusion_list
        /// <summary>
        /// Filled only when questionMode is anything other than main.
        /// </summary>
        private List<string> partFtUsedList = new List<string>();//part_ft_used_list
        /// <summary>
        /// These default to empty strings, not null.
        /// </summary>
        private string testType = "";//test_type
        private string skill = "";//skill
        private string part = "";//part
        private List<Response> responses = new List<Response>();//responses
        /// <summary>
        /// AddToResponses indexes this by the current part, so an entry for that part must exist
        /// beforehand or KeyNotFoundException is thrown.
        /// </summary>
        private Dictionary<string, List<Response>> responsesByPart = new Dictionary<string, List<Response>>(); //responses_by_part
        /// <summary>
        /// A plain double starting at 0.0, while the thetaByPart values and presetTheta are
        /// nullable, so an absent per-part or preset estimate is null rather than 0.
        /// </summary>
        private double theta;//theta
        private Dictionary<string, double?> thetaByPart = new Dictionary<string, double?>();//theta_by_part
        private double? presetTheta; //preset_theta
        /// <summary>
        /// 0 means unset: WorkFlow.Run replaces it with ProcessIdDefault (1), and Process.After
        /// overwrites it after each process when Next matches.
        /// </summary>
        private int targetProcessId; //target_process_id
        private bool isTimeOver;　//is_time_over
        private bool isRestart;　//is_restart
        /// <summary>
        /// Compared by exact string; any value other than "main" takes the fast-test branch in both
        /// Add methods.
        /// </summary>
        private string questionMode = LibConstants.QuestionModeMain;//question_mode

        /**
         * result を返却する
         * 
         * @access public
         * @return result
         **/
        public Result Result
        {
            get { return result; }
            set { result = value; }
        }

        /**
         * パートが切り替わった時点での、過去の受験アイテムグループのリストを返却する
         * 
         * @access public
         * @return past_exclusion_list
         **/
        public List<string> PastExclusionList
        {
            get { return pastExclusionList; }
            // Setters swap in the given list object itself, and later calls operate on that
            // object; assigning null makes IsExcluded and the Add methods throw
            // NullReferenceException.
            set { pastExclusionList = value; }
        }

        /**
         * 受験済みアイテムグループのリストを返却する
         * 
         * @access public
         * @return exclusion_list
         **/
        public List<string> ExclusionList
        {
            get { return exclusionList; }
            set { exclusionList = value; }
        }

        /**
         * 受験済みリスト（アイテムグループ）を返却する
         * 
         * @access public
         * @return used_list
         **/
        public List<string> UsedList
        {
            get { return usedList; }
            set { usedList = value; }
        }

        /**
         * 時間切れで受験しなかったアイテムグループのリストを返却する
         * 
         * @access public
         * @return time_over_exclusion_list
         **/
        public List<string> TimeOverExclusionList
        {
            get { return timeOverExclusionList; }
            set { timeOverExclusionList = value; }
        }

        /**
         * パート内受験済みリスト（アイテムグループ）を返却する
         * 
         * @access public
         * @return part_used_list
         **/
        public List<string> PartUsedList
        {
            get { return partUsedList; }
            set { partUsedList = value; }
        }

        /**
         * パート内時間切れで受験しなかったアイテムグループのリストを返却する
         * 
         * @access public
         * @return part_time_over_used_list
         **/
        public List<string> PartTimeOverUsedList
        {
            get { return partTimeOverUsedList; }
            set { partTimeOverUsedList = value; }
        }

        /**
         * アッパーテイラー確認問題で受験済みのアイテムグループのリストを返却する
         * 
         * @access public
         * @return ft_exclusion_list
         **/
        public List<string> FtExclusionList
        {
            get { return ftExclusionList; }
            set { ftExclusionList = value; }
        }

        /**
         * パートが切り替わった時点でのアッパーテイラー確認問題で受験したアイテムグループのリストを返却する
         * 
         * @access public
         * @return part_ft_used_list
         **/
        public List<string> PartFtUsedList
        {
            get { return partFtUsedList; }
            set { partFtUsedList = value; }
        }

        /**
         * test_type を返却する
         * 
         * @access public
         * @return test_type
         **/
        public String TestType
        {
            get { return testType; }
            set { testType = value; }
        }

        /**
         * skill を返却する
         * 
         * @access public
         * @return skill
         **/
        public String Skill
        {
            get { return skill; }
            set { skill = value; }
        }

        /**
         * part を返却する
         * 
         * @access public
         * @return part
         **/
        public String Part
        {
            get { return part; }
            set { part = value; }
        }

        /**
         * responses を返却する
         * 
         * @access public
         * @return responses
         **/
        public List<Response> Responses
        {
            get { return responses; }
            set { responses = value; }
        }

        /**
         * パートごとのレスポンスを返却する
         * 
         * @access public
         * @return responses_by_part
         **/
        public Dictionary<string, List<Response>> ResponsesByPart
        {
            get { return responsesByPart; }
            set { responsesByPart = value; }
        }


        /**
         * theta を返却する
         * 
         * @access public
         * @return theta
         **/
        public double Theta
        {
            get { return theta; }
            set { theta = value; }
        }

        /**
         * パートごとの推定スコアを返却する
         * 
         * @access public
         * @return theta_by_part
         **/
        public Dictionary<string, double?> ThetaByPart
        {
            get { return thetaByPart; }
            set { thetaByPart = value; }
        }

        /**
         * preset_theta を返却する
         * 
         * @access public
         * @return preset_theta
         **/
        public double? PresetTheta
        {
            get { return presetTheta; }
            set { presetTheta = value; }
        }

        /**
         * target_process_id を返却する
         * 
         * @access public
         * @return target_process_id
         **/
        public int TargetProcessId
        {
            get { return targetProcessId; }
            set { targetProcessId = value; }
        }

        /**
         * is_time_over を返却する
         * 
         * @access public
         * @return is_time_over
         **/
        public bool IsTimeOver
        {
            get { return isTimeOver; }
            set { isTimeOver = value; }
        }

        /**
         * is_restart を返却する
         * 
         * @access public
         * @return is_restart
         **/
        public bool IsRestart
        {
            get { return isRestart; }
            set { isRestart = value; }
        }

        /**
         * question_mode を返却する
         * 
         * @access public
         * @return question_mode
         **/
        public string QuestionMode
        {
            get { return questionMode; }
            set { questionMode = value; }
        }

        /**
         * exclusionList もしくは timeOverExclusionList に追加する
         * 
         * @access public
         * @param string itemGoupId
         **/
        public void AddToExclusionList(string itemGoupId)
        {
            // Main mode within time goes to exclusionList, main mode after time over goes to
            // timeOverExclusionList, and any other mode goes to ftExclusionList. There is no
            // duplicate check, so adding an id twice stores it twice, and IsExcluded still answers
            // true.
            if (questionMode == LibConstants.QuestionModeMain)
            {
                if (isTimeOver)
                {
                    timeOverExclusionList.Add(itemGoupId);
                }
                else
                {
                    exclusionList.Add(itemGoupId);
                }
            }
            else
            {
                ftExclusionList.Add(itemGoupId);
            }

        }

        /**
         * 受験済みリストに指定した itemGroupの id が登録されているかを検査する
         * 
         * @access public
         * @param string itemGroupId
         * @return bool true:いる、false:いない
         **/
        public bool IsExcluded(string itemGroupId)
        {
            bool ret = false;

            // Returns true if the id appears in any of the four exclusion lists, including
            // pastExclusionList; used lists are not checked.
            if ( pastExclusionList.Contains(itemGroupId)
                 || exclusionList.Contains(itemGroupId)
                 || ftExclusionList.Contains(itemGroupId)
                 || timeOverExclusionList.Contains(itemGroupId)
                )
            {
                ret = true;
            }

            return ret;
        }


        /**
         * レスポンスに回答を追加する
         * 
         * @access public
         * @param Response response
         **/
        public void AddToResponses(Response response)
        {
            // In main mode the response goes to responses and to responsesByPart for the current
            // part; in any other mode it is recorded only as a partFtUsedList key and is not kept
            // as a Response.
            if (questionMode == LibConstants.QuestionModeMain)
            {
                responses.Add(response);
                responsesByPart[part].Add(response);
                // After time over, the item key goes only to partTimeOverUsedList, so usedList and
                // partUsedList count only items answered within time.
                if (isTimeOver)
                {
                    //一問も問題を解いてない場合ははmain内で時間切れになっているため一問解いている前提のis_first_mainを条件にしていない
                    partTimeOverUsedList.Add(response.ItemGroupId + LibConstants.NextKeyDelimiter + response.ItemId);
                }
                else
                {
                    // Both lists receive the identical key, so they stay in step until one of them
                    // is replaced through its property.
                    usedList.Add(response.ItemGroupId + LibConstants.NextKeyDelimiter + response.ItemId);
                    partUsedList.Add(response.ItemGroupId + LibConstants.NextKeyDelimiter + response.ItemId);
                }
            }
            else
            {
                partFtUsedList.Add(response.ItemGroupId + LibConstants.NextKeyDelimiter + response.ItemId);
            }
        }
    }
}
