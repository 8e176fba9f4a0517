using System;
using DalnoDex.Core.Domains.Logic;
using DalnoDex.Core.Models.Examination;
using DalnoDex.Core.Models.Setting;

namespace DalnoDex.Core.Utils
{
    /// <summary>
    /// Fills header templates: &lt;Q&gt; becomes the 1-based question number and &lt;S&gt; becomes
    /// the 1-based statement number.
    /// </summary>
    public static class StatementHeaderUtil
    {
        /// <summary>
        /// Header shown above a statement. For example, a Multi template "Q&lt;Q&gt;-&lt;S&gt;"
        /// gives "Q3-2" for the third question's second statement.
        /// </summary>
        public static string CreateString(IExaminationLogic logic, Question question, MainStatement mainStatement)
        {
            string header;
            switch (logic.Setting.Exam.MarkMode)
            {
                // Page mode numbers statements by TotalMainStatementIndex exactly as stored, with
                // no +1 added, and ignores <S>.
                case MarkMode.Page:
                    header = logic.Setting.Text.statement.StatementHeader.Single;
                    header = header.Replace("<Q>", mainStatement.TotalMainStatementIndex.ToString());
                    break;
                case MarkMode.Statement:
                {
                    // IndexOf returns -1 when the question is not in the list, which would make
                    // the number 0.
                    var i = logic.Questions.IndexOf(question);
                    if (question.MainStatements.Count > 1)
                    {
                        header = logic.Setting.Text.statement.StatementHeader.Multi;
                        header = header.Replace("<Q>", (i + 1).ToString() ?? "");
                        header = header.Replace("<S>", (mainStatement.Order + 1).ToString() ?? "");
                    }
                    else
                    {
                        header = logic.Setting.Text.statement.StatementHeader.Single;
                        header = header.Replace("<Q>", (i + 1).ToString() ?? "");


                    }

                    break;
                }
                case MarkMode.Set:
                {
                    var i = logic.Questions.IndexOf(question);

                    // In Set mode, a question whose UseCommon is absolute gets a single number
                    // even when it has several statements.
                    if (CommonTypeUtil.IsAbsolute(question.UseCommon))
                    {
                        header = logic.Setting.Text.statement.StatementHeader.Single;
                        header = header.Replace("<Q>", (i + 1).ToString());
                    }
                    else if (question.MainStatements.Count > 1)
                    {
                        header = logic.Setting.Text.statement.StatementHeader.Multi;
                        header = header.Replace("<Q>", (i + 1).ToString() ?? "");
                        header = header.Replace("<S>", (mainStatement.Order + 1).ToString() ?? "");
                    }
                    else
                    {
                        header = logic.Setting.Text.statement.StatementHeader.Single;
                        header = header.Replace("<Q>", (i + 1).ToString());
                    }

                    break;
                }
                // Any MarkMode not listed above throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return header;
        }


        /// <summary>
        /// Label for the index list. A non-empty IndexTitle on the statement takes priority over
        /// the templates in every mode.
        /// </summary>
        public static string CreateIndexString(IExaminationLogic logic, Question question, MainStatement mainStatement)
        {
            if (!string.IsNullOrEmpty(mainStatement.IndexTitle))
            {
                string title = mainStatement.IndexTitle;
                var i = logic.Questions.IndexOf(question);
                return title.Replace("<Q>", (i + 1).ToString()).Replace("<S>", (mainStatement.Order + 1).ToString());
            }

            string header;
            switch (logic.Setting.Exam.MarkMode)
            {
                case MarkMode.Page:
                    header = logic.Setting.Text.index == null ? "" : logic.Setting.Text.index.StatementHeader.Single;
                    header = header.Replace("<Q>", mainStatement.TotalMainStatementIndex.ToString());
                    break;
                case MarkMode.Statement:
                {
                    var i = logic.Questions.IndexOf(question);
                    if (question.MainStatements.Count > 1)
                    {
                        header = logic.Setting.Text.index == null ? "" : logic.Setting.Text.index.StatementHeader.Multi;
                        header = header.Replace("<Q>", (i + 1).ToString() ?? "");
                        header = header.Replace("<S>", (mainStatement.Order + 1).ToString() ?? "");
                    }
                    else if (logic.Setting.Text.index == null)
                    {
                        header = "";
                    }
                    else
                    {
                        header = logic.Setting.Text.index.StatementHeader.Single;
                        header = header.Replace("<Q>", (i + 1).ToString() ?? "");
                    }

                    break;
                }
                case MarkMode.Set:
                {
                    var i = logic.Questions.IndexOf(question);
                    if (CommonTypeUtil.IsAbsolute(question.UseCommon))
                    {
                        header = logic.Setting.Text.index == null ? "" : logic.Setting.Text.index.StatementHeader.Single;
                        header = header.Replace("<Q>", (i + 1).ToString());
                    }
                    else if (question.MainStatements.Count > 1)
                    {
                        header = logic.Setting.Text.index == null ? "" : logic.Setting.Text.index.StatementHeader.Multi;
                        header = header.Replace("<Q>", (i + 1).ToString() ?? "");
                        header = header.Replace("<S>", (mainStatement.Order + 1).ToString() ?? "");
                    }
                    else
                    {
                        header = logic.Setting.Text.index == null ? "" : logic.Setting.Text.index.StatementHeader.Single;
                        header = header.Replace("<Q>", (i + 1).ToString());
                    }

                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return header;
        }
    }
}
