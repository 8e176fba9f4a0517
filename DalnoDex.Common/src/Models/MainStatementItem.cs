/*
 * Keeps a statement item's border and mark in step with whether its statement or its question is
 * marked. The constructor subscribes to changes on both user responses and runs Update once, so
 * the look is right from the start and after every change.
 */
using DalnoDex.Core.Models.Examination;
using System.Windows;
using System.Windows.Media;

namespace DalnoDex.Common.Models
{
    public class MainStatementItem : StatementItem
    {
        public readonly Question Question;
        public readonly MainStatement MainStatement;
        public MainStatementItem(string name, int statementIndex, IndexItem parent, Question question, MainStatement mainStatement)
            : base(name, statementIndex, parent)
        {
            Question = question;
            MainStatement = mainStatement;
            // Any property change on either response re-runs Update, not only a change of Marked.
            Question.QuestionUserResponse.PropertyChanged += (sender, args) => Update();
            MainStatement.MainStatementUserResponse.PropertyChanged += (sender, args) => Update();
            Update();
        }

        private void Update()
        {
            // Either mark is enough: a marked question with an unmarked statement still gets the
            // accent border.
            if (MainStatement.MainStatementUserResponse.Marked || Question.QuestionUserResponse.Marked)
            {
                // FindResource throws if no AccentBrush resource is reachable from the
                // application.
                Border = (Brush)Application.Current.FindResource("AccentBrush");
                MarkVisibility = Visibility.Visible;
                BorderThickness = 2;
            }
            else
            {
                Border = Brushes.Black;
                // Hidden keeps the mark's layout space, so items do not shift when it toggles.
                MarkVisibility = Visibility.Hidden;
                BorderThickness = 1;
            }
        }
    }
}
