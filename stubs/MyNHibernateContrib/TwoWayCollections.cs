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
    public class TwoWaySet<TChild, TParent> : SetView<TChild>, ITwoWayCollection<TChild, TParent>
        where TChild : class, IParentReferencingNode<TChild, TParent>
        where TParent : class, IReferenceableParent<TChild, TParent>
    {
        private readonly TParent parent;

        public TwoWaySet(TParent parent, ISet<TChild> set) : base(set)
        {
            this.parent = parent;
        }

        public override void Add(TChild item)
        {
            TParent previous = item.Parent;
            if (previous != null && !ReferenceEquals(previous, parent))
                previous.ContainingCollection.Remove(item);
            item.Parent = parent;
            set.Add(item);
        }

        public override bool Remove(TChild item)
        {
            if (!RemoveFromSet(item))
                return false;
            item.Parent = null;
            return true;
        }

        public override void Clear()
        {
            foreach (TChild item in set)
                item.Parent = null;
            set.Clear();
        }
    }

    /// <summary>A set over one side of a many-to-many link: Add and Remove update the other side too.</summary>
    public class ManyToManySet<T, TOwner> : SetView<T>
        where T : IManyToManyNode<T, TOwner>
        where TOwner : IManyToManyNode<TOwner, T>
    {
        private readonly TOwner owner;

        public ManyToManySet(TOwner owner, ISet<T> set) : base(set)
        {
            this.owner = owner;
        }

        public override void Add(T item)
        {
            // The other side's Add finds the owner already linked back and stops there.
            if (set.Add(item))
                item.Collection.Add(owner);
        }

        public override bool Remove(T item)
        {
            if (!RemoveFromSet(item))
                return false;
            item.Collection.Remove(owner);
            return true;
        }

        public override void Clear()
        {
            foreach (T item in new List<T>(set))
                Remove(item);
        }
    }

    /// <summary>A collection over a mapped set, whose changes keep the other side in step.</summary>
    public abstract class SetView<T> : ICollection<T>
    {
        protected readonly ISet<T> set;

        protected SetView(ISet<T> set)
        {
            this.set = set;
        }

        public abstract void Add(T item);
        public abstract bool Remove(T item);
        public abstract void Clear();
        public bool Contains(T item) { return set.Contains(item); }
        public void CopyTo(T[] array, int arrayIndex) { set.CopyTo(array, arrayIndex); }
        public int Count { get { return set.Count; } }
        public bool IsReadOnly { get { return false; } }
        public IEnumerator<T> GetEnumerator() { return set.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        /// <summary>
        /// Removes an item; an entity's hash changes when it is saved, so the set may hold it under
        /// the hash it had before, and is then filled anew under the current hashes.
        /// </summary>
        protected bool RemoveFromSet(T item)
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
