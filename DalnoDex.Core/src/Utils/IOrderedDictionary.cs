/*
 * Joins the non-generic ordered dictionary with the generic dictionary and adds typed Add and
 * Insert. The new int indexer hides the object-typed positional indexer, so index lookups return
 * TValue.
 */
using System.Collections.Generic;

namespace DalnoDex.Core.Utils
{
    /// <summary>
    /// 順序付きディクショナリのジェネリック版
    /// </summary>
    public interface IOrderedDictionary<TKey, TValue> :
        System.Collections.Specialized.IOrderedDictionary,
        System.Collections.Generic.IDictionary<TKey, TValue>
    {
        void Add(TKey key, TValue value);

        void Insert(int index, TKey key, TValue value);

        new TValue this[int index] { get; set; }
    }
}
