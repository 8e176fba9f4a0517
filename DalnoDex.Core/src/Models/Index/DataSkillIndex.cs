/*
 * Keeps the group statements keyed by group id and, on each assignment, builds two lookups from
 * every item's StatementId: one to the item itself and one to its group's key. The lookup methods
 * return null for unknown ids and need GroupStatements assigned first, since both tables stay null
 * until then.
 */
using System;
using System.Collections.Generic;

namespace DalnoDex.Core.Models.Index {
    public class DataSkillIndex {

        private Dictionary<string, ItemIndex> _itemDictionary;
        private Dictionary<string, string> _groupStatementIdByStatementId;
        private Dictionary<string, GroupStatementIndex> _groupStatements;

        /// <summary>
        /// group_statements.json の内容
        /// </summary>
        public Dictionary<string, GroupStatementIndex> GroupStatements {
            get => _groupStatements;
            set {
                _groupStatements = value;

                // The tables are rebuilt on every assignment, so entries from an earlier value are
                // dropped. A StatementId found in several groups maps to the group enumerated
                // last.
                _itemDictionary = new Dictionary<string, ItemIndex>();
                _groupStatementIdByStatementId = new Dictionary<string, string>();
                foreach (var pair in _groupStatements) {
                    foreach (var itemIndex in pair.Value.Items) {
                        _itemDictionary[itemIndex.StatementId] = itemIndex;
                        _groupStatementIdByStatementId[itemIndex.StatementId] = pair.Key;
                    }
                }
            }
        }

        /// <summary>
        /// StatementIdからIndexを取得する。
        /// </summary>
        public ItemIndex GetItemIndexByStatementId(string statementId) {
            // This throws if GroupStatements was never assigned or statementId is null.
            if (!_itemDictionary.ContainsKey(statementId)) {
                return null;
            }
            return _itemDictionary[statementId];
        }

        /// <summary>
        /// StatementIdからGroupStatementIdを取得する。
        /// </summary>
        public string GetGroupStatementIdByStatementId(string statementId) {
            if (!_groupStatementIdByStatementId.ContainsKey(statementId)) {
                return null;
            }
            return _groupStatementIdByStatementId[statementId];
        }

    }
}
