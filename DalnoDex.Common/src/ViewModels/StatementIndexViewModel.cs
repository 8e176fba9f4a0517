/*
 * Turns a DataSkillIndex into a list of named groups of statements for an index view. Clicking a
 * statement raises StartStatementEvent with the group name and the statement's transformed id.
 * SetGroup can be called again to replace the whole list.
 */
using DalnoDex.Core.Models;
using DalnoDex.Core.Models.Index;
using Livet;
using Reactive.Bindings;
using System.Collections.Generic;
using System.Linq;

namespace DalnoDex.Common.ViewModels
{
    public class StatementIndexViewModel : ViewModel
    {
        public delegate void ClickStatementMethodDelegate(string groupStatementId, string statementId);
        public event ClickStatementMethodDelegate StartStatementEvent;
        public delegate void LogoutMethodDelegate();
        public event LogoutMethodDelegate LogoutEvent;

        public ReactiveProperty<int> VerticalOffset { get; private set; }
        public ReactiveProperty<List<Group>> List { get; private set; }

        private User _User;
        public User User
        {
            get { return _User; }
            set
            {
                if (_User == value)
                    return;
                _User = value;
                RaisePropertyChanged(nameof(User));
            }
        }

        public StatementIndexViewModel(DataSkillIndex dataIndex)
        {
            List = new ReactiveProperty<List<Group>>();
            SetGroup(dataIndex);
            VerticalOffset = new ReactiveProperty<int>();
        }

        /// <summary>
        /// Builds a fresh list with one Group per GroupStatements entry, named by its key and
        /// holding one Statement per item. It then assigns the list as a new List value, so
        /// observers see one change rather than per-item updates.
        /// </summary>
        public void SetGroup(DataSkillIndex dataIndex)
        {
            var data = new List<Group>();
            dataIndex.GroupStatements.ToList().ForEach(groupStatements =>
            {
                var g = new Group(groupStatements.Key);
                groupStatements.Value.Items.ForEach(index =>
                {
                    var s = new Statement(index.StatementId, g);
                    g.Statements.Add(s);
                });
                data.Add(g);
            });
            List.Value = data;
        }

        public void Initialize()
        {

        }

        /// <summary>
        /// ログアウト
        /// </summary>
        public void Logout()
        {
            LogoutEvent?.Invoke();
        }

        /// <summary>
        /// Passes Id, which has its underscores doubled, not the raw id given to the constructor.
        /// </summary>
        public void ClickStatement(Statement statement)
        {
            StartStatementEvent?.Invoke(statement.Parent.Name, statement.Id);
        }
    }

    /// <summary>
    /// A named bucket of statements. Statement keeps a back-reference to its group so a click can
    /// report the group name.
    /// </summary>
    public class Group
    {
        public Group(string name)
        {
            Name = name;
            Statements = new List<Statement>();
        }

        public List<Statement> Statements { get; private set; }
        public string Name { get; private set; }
    }

    public class Statement
    {
        readonly string _id;
        public Statement(string id, Group parent)
        {
            _id = id;
            Parent = parent;
        }

        /// <summary>
        /// Doubles every underscore on each read, for example "a_b" becomes "a__b"; the stored id
        /// is unchanged.
        /// </summary>
        public string Id
        {
            get
            {
                return _id.Replace("_", "__");
            }
        }

        public Group Parent {get;}

    }
}
