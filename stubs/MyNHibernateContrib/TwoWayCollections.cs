// Replacement for the outside library MyNHibernateContrib, which no registry serves: written from
// its callers (the entities and the tests), with only the members that they use.
using System.Collections;
using System.Collections.Generic;

namespace MyNHibernateContrib.TwoWayCollections
{
    /// <summary>A child that knows the parent whose collection holds it.</summary>
    public interface IParentReferencingNode<TChild, TParent>
    {
        TParent Parent { get; set; }
    }

    /// <summary>A parent that hands out the collection of its children.</summary>
    public interface IReferenceableParent<TChild, TParent>
    {
        ITwoWayCollection<TChild, TParent> ContainingCollection { get; }
    }

    /// <summary>A collection of children that keeps each child's Parent in step.</summary>
    public interface ITwoWayCollection<TChild, TParent> : ICollection<TChild>
    {
    }

    /// <summary>One side of a many-to-many link, which hands out its set of the other side.</summary>
    public interface IManyToManyNode<TSelf, TOther>
        where TSelf : IManyToManyNode<TSelf, TOther>
        where TOther : IManyToManyNode<TOther, TSelf>
    {
        ManyToManySet<TOther, TSelf> Collection { get; }
    }

    /// <summary>
    /// A set over a mapped set of children: Add makes this parent the child's Parent, taking the
    /// child out of the collection of the parent it had, and Remove clears the child's Parent.
    /// </summary>
    public class TwoWaySet<TChild, TParent> : ITwoWayCollection<TChild, TParent>
        where TChild : class, IParentReferencingNode<TChild, TParent>
        where TParent : class, IReferenceableParent<TChild, TParent>
    {
        private readonly TParent parent;
        private readonly ISet<TChild> set;

        public TwoWaySet(TParent parent, ISet<TChild> set)
        {
            this.parent = parent;
            this.set = set;
        }

        public void Add(TChild item)
        {
            TParent previous = item.Parent;
            if (previous != null && !ReferenceEquals(previous, parent))
                previous.ContainingCollection.Remove(item);
            item.Parent = parent;
            set.Add(item);
        }

        public bool Remove(TChild item)
        {
            if (!SetOperations.Remove(set, item))
                return false;
            item.Parent = null;
            return true;
        }

        public void Clear()
        {
            foreach (TChild item in set)
                item.Parent = null;
            set.Clear();
        }

        public bool Contains(TChild item) { return set.Contains(item); }
        public void CopyTo(TChild[] array, int arrayIndex) { set.CopyTo(array, arrayIndex); }
        public int Count { get { return set.Count; } }
        public bool IsReadOnly { get { return false; } }
        public IEnumerator<TChild> GetEnumerator() { return set.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    /// <summary>A set over one side of a many-to-many link: Add and Remove update the other side too.</summary>
    public class ManyToManySet<T, TOwner> : ICollection<T>
        where T : IManyToManyNode<T, TOwner>
        where TOwner : IManyToManyNode<TOwner, T>
    {
        private readonly TOwner owner;
        private readonly ISet<T> set;

        public ManyToManySet(TOwner owner, ISet<T> set)
        {
            this.owner = owner;
            this.set = set;
        }

        public void Add(T item)
        {
            // The other side's Add finds the owner already linked back and stops there.
            if (set.Add(item))
                item.Collection.Add(owner);
        }

        public bool Remove(T item)
        {
            if (!SetOperations.Remove(set, item))
                return false;
            item.Collection.Remove(owner);
            return true;
        }

        public void Clear()
        {
            foreach (T item in new List<T>(set))
                Remove(item);
        }

        public bool Contains(T item) { return set.Contains(item); }
        public void CopyTo(T[] array, int arrayIndex) { set.CopyTo(array, arrayIndex); }
        public int Count { get { return set.Count; } }
        public bool IsReadOnly { get { return false; } }
        public IEnumerator<T> GetEnumerator() { return set.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    internal static class SetOperations
    {
        /// <summary>
        /// Removes an item; an entity's hash changes when it is saved, so a set may hold it under
        /// the hash it had before, and is then filled anew under the current hashes.
        /// </summary>
        internal static bool Remove<T>(ISet<T> set, T item)
        {
            if (set.Remove(item))
                return true;
            List<T> items = new List<T>(set);
            if (!items.Remove(item))
                return false;
            set.Clear();
            foreach (T other in items)
                set.Add(other);
            return true;
        }
    }
}
