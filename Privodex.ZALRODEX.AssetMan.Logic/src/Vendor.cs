/*
 * Vendor is a persisted entity that owns a set of asset types linked back to it. The backing set
 * is created lazily and wrapped on demand by a TwoWaySet. Identity follows the database Id once
 * one exists, and falls back to reference identity for unsaved objects.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Globalization;
using MyNHibernateContrib.TwoWayCollections;
using Iesi.Collections;

namespace Privodex.ZALRODEX.AssetMan.Logic
{
    public class Vendor : IReferenceableParent<AssetType, Vendor>
    {
        private int id;
        private string name;
        private ISet<AssetType> assetTypesSet;
        private TwoWaySet<AssetType, Vendor> assetTypes;

        public Vendor() 
        {
        }
        public Vendor(string name) : this()
        {
            Name = name;
        }

        public int Id { get { return id; } private set { id = value; } }
        public virtual string Name { get { return name; } set { name = value; } }
        protected ISet<AssetType> AssetTypesSet
        {
            get { if (assetTypesSet == null) assetTypesSet = new HashSet<AssetType>();
                return assetTypesSet; }
            // Replacing the backing set clears the cached wrapper, so the next AssetTypes read
            // wraps the new set rather than the old one.
            set { assetTypesSet = value; assetTypes = null; }
        }
        public TwoWaySet<AssetType, Vendor> AssetTypes
        {
            get
            {
                if (assetTypes == null)
                    assetTypes = new TwoWaySet<AssetType, Vendor>(this, AssetTypesSet);
                return assetTypes;
            }
        }

        public override bool Equals(object obj)
        {
            Vendor vendor = obj as Vendor;
            if (vendor == null)
                return false;

            // we are not having 0-value autoincrement generated Ids, so this should be OK for setting up a dictionary
            if (Id == 0 && vendor.Id == 0)
                return object.ReferenceEquals(this, vendor);

            // If either side has an Id, vendors compare by Id. For example, Id 0 against Id 5
            // gives false.
            return Id == vendor.Id;
        }

        public override int GetHashCode()
        {
            if (Id == 0)
                return base.GetHashCode();

            // The key combines the type name with the invariant-formatted Id, so vendors that
            // compare equal by Id also hash alike.
            string key = MethodBase.GetCurrentMethod().DeclaringType.FullName + "#" +
                Id.ToString(NumberFormatInfo.InvariantInfo);
            return key.GetHashCode();
        }

        public override string ToString()
        {
            return Name;
        }

        ITwoWayCollection<AssetType, Vendor> IReferenceableParent<AssetType, Vendor>.ContainingCollection
        {
            // Returns the same lazily built wrapper that AssetTypes exposes.
            get { return AssetTypes; }
        }
    }
}
