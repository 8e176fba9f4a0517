/*
 * Holds fixed numeric settings as static readonly fields: a scalar D, bounds and limits whose
 * names tie them to a bisection search, default and preset values for theta and standard
 * deviation, per-skill option counts, and per-part maximum item counts for the main and fast-test
 * phases. The two count tables are keyed first by a test type string from LibConstants and then by
 * a skill string joined directly to a part string. The initializers here read LibConstants fields,
 * and C# initializes LibConstants before those fields are read, so the keys are never null when
 * these tables are built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZenvoTra.Core.Config
{
    /// <summary>
    /// The count tables are ReadOnlyDictionary wrappers, so keys cannot be added or replaced
    /// through them, but the inner Dictionary values of MaxItemCount and MaxFtItemCount are
    /// ordinary mutable dictionaries. Inner keys are a skill plus a part, so listening part A
    /// becomes "listeningA"; under test type "kentei" MaxItemCount gives 7 for that key and
    /// MaxFtItemCount gives 1. Only listening and reading parts A to C have entries, and every
    /// assessment fast-test count is 0; looking up any other key throws KeyNotFoundException.
    /// OptionCount gives 5 for each of the four skills, separate from OptionCountInformation (3)
    /// and OptionCountParamB (2).
    /// </summary>
    public class CustomConstants
    {
        /// <summary>
        /// The constructor does nothing; every member is static, so instances carry no state and
        /// the values are reached through the class name.
        /// </summary>
        public CustomConstants()
        {
        }

        /// <summary>
        /// These are static readonly, not const: the value is fixed when the type is initialized
        /// and read at run time, so callers in other assemblies see a changed value without being
        /// rebuilt, whereas a const would be copied into them.
        /// </summary>
        public static readonly Double D = 1.7;

        /// <summary>
        /// The threshold is 1e-6, many orders of magnitude below the width of the interval the two
        /// bounds below define.
        /// </summary>
        public static readonly Double BisectionThreshold = 0.000001;

        /// <summary>
        /// BisectionLeft (-10) is below BisectionRight (10), so the pair encloses an interval of
        /// width 20.
        /// </summary>
        public static readonly Double BisectionRight = 10;

        public static readonly Double BisectionLeft = -10;

        /// <summary>
        /// The loop limit of 50 is an Int32 count, unlike the Double values around it.
        /// </summary>
        public static readonly Int32 BisectionLoopLimit = 50;

        /// <summary>
        /// ThetaDefault is a plain Double, while CatParams keeps PresetTheta as a nullable double,
        /// so a default value and an absent preset stay distinguishable.
        /// </summary>
        public static readonly Double ThetaDefault = 1.5;

        /// <summary>
        /// SdDefault (2.0) and SdPreset (0.75) form a pair in the same way as ThetaDefault and a
        /// preset theta; this class holds both and selects neither.
        /// </summary>
        public static readonly Double SdDefault = 2.0;

        public static readonly Double SdPreset = 0.75;

        /**
        * OptionCount
        * 選択式の問題の選択肢数
        **/
        public static readonly ReadOnlyDictionary<string, Int32> OptionCount = new ReadOnlyDictionary<string, Int32>(
            new Dictionary<string, Int32>(){
                {
                    LibConstants.SkillListening,
                    5
                },
                {
                    LibConstants.SkillReading,
                    5
                },
                {
                    LibConstants.SkillSpeaking,
                    5
                },
                {
                    LibConstants.SkillWriting,
                    5
                }
            }
        );

        /**
        * OptionCountInformation
        * 「話者の意図把握」問題の選択肢数
        **/
        public static readonly Int32 OptionCountInformation = 3;

        /**
        * OptionCountParamB
        * I-CATで2枝選択肢もしくは誤用病院は2としている
        **/
        public static readonly Int32 OptionCountParamB = 2;

        /**
        * MaxItemCount
        **/
        public static readonly ReadOnlyDictionary<string, Dictionary<string, Int32>> MaxItemCount = new ReadOnlyDictionary<string, Dictionary<string, Int32>>(
            new Dictionary<string, Dictionary<string, Int32>>(){
                {
                    LibConstants.TestTypeKentei,
                    new Dictionary<string, Int32>(){
                        {
                            LibConstants.SkillListening + LibConstants.PartA,
                            7
                        },
                        {
                            LibConstants.SkillListening + LibConstants.PartB,
                            10
                        },
                        {
                            LibConstants.SkillListening + LibConstants.PartC,
                            10
                        },
                        {
                            LibConstants.SkillReading + LibConstants.PartA,
                            12
                        },
                        {
                            LibConstants.SkillReading + LibConstants.PartB,
                            7
                        },
                        {
                            LibConstants.SkillReading + LibConstants.PartC,
                            6
                        }
                    }
                },
                {
                    LibConstants.TestTypeAssessment,
                    new Dictionary<string, Int32>(){
                        {
                            LibConstants.SkillListening + LibConstants.PartA,
                            5
                        },
                        {
                            LibConstants.SkillListening + LibConstants.PartB,
                            8
                        },
                        {
                            LibConstants.SkillListening + LibConstants.PartC,
                            8
                        },
                        {
                            LibConstants.SkillReading + LibConstants.PartA,
                            10
                        },
                        {
                            LibConstants.SkillReading + LibConstants.PartB,
                            5
                        },
                        {
                            LibConstants.SkillReading + LibConstants.PartC,
                            3
                        }
                    }
                }
            }
        );

        /**
        * MaxFtItemCount
        * 出題数は実装章20-2-4.出題数・打切り条件・ファストテストの内容を確認
        **/
        public static readonly ReadOnlyDictionary<string, Dictionary<string, Int32>> MaxFtItemCount = new ReadOnlyDictionary<string, Dictionary<string, Int32>>(
            new Dictionary<string, Dictionary<string, Int32>>(){
                {
                    LibConstants.TestTypeKentei,
                    new Dictionary<string, Int32>(){
                        {
                            LibConstants.SkillListening + LibConstants.PartA,
                            1
                        },
                        {
                            LibConstants.SkillListening + LibConstants.PartB,
                            1
                        },
                        {
                            LibConstants.SkillListening + LibConstants.PartC,
                            1
                        },
                        {
                            LibConstants.SkillReading + LibConstants.PartA,
                            1
                        },
                        {
                            LibConstants.SkillReading + LibConstants.PartB,
                            1
                        },
                        {
                            LibConstants.SkillReading + LibConstants.PartC,
                            3
                        }
                    }
                },
                {
                    LibConstants.TestTypeAssessment,
                    new Dictionary<string, Int32>(){
                        {
                            LibConstants.SkillListening + LibConstants.PartA,
                            0
                        },
                        {
                            LibConstants.SkillListening + LibConstants.PartB,
                            0
                        },
                        {
                            LibConstants.SkillListening + LibConstants.PartC,
                            0
                        },
                        {
                            LibConstants.SkillReading + LibConstants.PartA,
                            0
                        },
                        {
                            LibConstants.SkillReading + LibConstants.PartB,
                            0
                        },
                        {
                            LibConstants.SkillReading + LibConstants.PartC,
                            0
                        }
                    }
                }
            }
        );

   }
}
