// Replacement for the outside library MyNHibernateContrib, which no registry serves: written from
// its callers (Manager's query results), with only the members that they use.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace MyNHibernateContrib.GenericCollections
{
    /// <summary>A typed list of the items of a non-generic list.</summary>
    public class IListWrapper<T> : List<T>
    {
        public IListWrapper(IList list) : base(list.Cast<T>())
        {
        }
    }

    /// <summary>A typed sequence over a non-generic one.</summary>
    public class IEnumerableWrapper<T> : IEnumerable<T>
    {
        private readonly IEnumerable items;

        public IEnumerableWrapper(IEnumerable items)
        {
            this.items = items;
        }

        public IEnumerator<T> GetEnumerator() { return items.Cast<T>().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
