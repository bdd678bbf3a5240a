using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using Iesi.Collections;
using Iesi.Collections.Generic;
using log4net;
using MyNHibernateContrib;
using MyNHibernateContrib.TwoWayCollections;

namespace Privodex.ZALRODEX.AssetMan.Logic
{
    /// <summary>
    /// The scheduling resolution allowed for a particular type of asset,
    /// such as "iPad" or "Projector"
    /// </summary>
    /// <hibernate-type class="NHibernate.Type.EnumStringType"
    ///                 assembly="Privodex.ZALRODEX.AssetMan.Logic"
    ///                 namespace="Privodex.ZALRODEX.AssetMan.Logic" />
    public enum SchedulingResolutions
    {
        /// <summary>Asset can only be checked in and out.</summary>
        Infinite = 0,
        /// <summary>Not currently supported.</summary>
        Minute,
        /// <summary>Not currently supported.</summary>
        Hour,
        /// <summary>Not currently supported.</summary>
        Day,
        /// <summary>Not currently supported.</summary>
        Semester
    }

    /// <summary>Describes a type of asset that can be managed by <see cref="Manager"/>.</summary>
    /// <hibernate-mapping xmlns="urn:nhibernate-mapping-2.2"><class>
    ///  <cache usage="read-write" />
    ///  <id name="Id"><generator class="native" /></id>
    ///  <many-to-one name="Vendor" column="VendorId" />
    ///  <property name="Model" length="50" />
    ///  <property name="Name" length="20" />
    ///  <property name="Description" length="100" />
    ///  <set name="AssetsSet" lazy="false" cascade="save-update">
    ///   <key column="AssetTypeId" />
    ///   <one-to-many class="Asset" />
    ///  </set>
    ///  <set name="TransferPrivilegesSet" lazy="false" cascade="save-update">
    ///   <key column="AssetTypeId" />
    ///   <one-to-many class="TransferPrivilege" />
    ///  </set>
    ///  <query name="FindAssetTypeByName">
    ///   <![CDATA[FROM AssetType AS type WHERE '(' || lowercase(type.Vendor.Name) || ' ' ||
    ///            lowercase(type.Name || Coalesce(type.Model, ''))|| ')' LIKE
    ///            '%' || lowercase(:name) || '%']]>
    ///  </query>
    /// </class></hibernate-mapping>
    public class AssetType : IParentReferencingNode<AssetType, Vendor>,
                             IReferenceableParent<Asset, AssetType>,
                             IReferenceableParent<TransferPrivilege, AssetType>
    {
        private int id;
        private Vendor vendor;
        private string model;
        private string name;
        private string description;
        private bool isMovable;
        private SchedulingResolutions schedulingResolution = SchedulingResolutions.Infinite;
        private ISet<Asset> assetsSet;
        private TwoWaySet<Asset, AssetType> assets;
        private ISet<TransferPrivilege> transferPrivilegesSet;
        private TwoWaySet<TransferPrivilege, AssetType> transferPrivileges;

        /// <summary>Create a new AssetType instance.</summary>
        public AssetType()
        {
            // do nothing
        }

        /// <summary>Create a new AssetType instance.</summary>
        /// <param name="name">Asset type name (i.e. "Projector")</param>
        public AssetType(string name)
            : this()
        {
            Name = name;
        }

        /// <summary>A unique identifier for the asset type.</summary>
        public Int32 Id
        {
            get { return id; }
            set { id = value; }
        }

        /// <summary>Vendor that produced/distributed this asset.</summary>
        /// <remarks>May be null if this is a custom asset.</remarks>
        public Vendor Vendor
        {
            get { return vendor; }
            private set { vendor = value; }
        }

        /// <summary>ID of the vendor that produced/distributed this asset.</summary>
        /// <remarks>May be zero if this is a custom asset.</remarks>
        public Int32 VendorId
        {
            get { return ((Vendor != null) ? Vendor.Id : 0); }
            // Any value of 0 or less clears the vendor; a positive value loads the vendor through
            // DbMgr.
            set { Vendor = (value > 0) ? DbMgr.Get<Vendor>(value) : null; }
        }

        /// <summary>The model designation of the asset.</summary>
        /// <remarks>May be null if unknown or not applicable.</remarks>
        public string Model
        {
            get { return model; }
            set { model = value; }
        }

        /// <summary>A short name for the asset type suitable for general display.</summary>
        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>Return the vendor name and asset name display together, separated by a space.</summary>
        public string VendorAndName
        {
            // With no vendor only Name is shown, e.g. "Projector"; otherwise "Acme Projector".
            get { return ((Vendor != null) ? Vendor.Name + " " : "") + Name; }
        }

        /// <summary>A description of the asset type in general.</summary>
        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        /// <summary>Whether this asset tends to be moved between locations.</summary>
        public bool IsMovable
        {
            get { return isMovable; }
            set { isMovable = value; }
        }

        /// <summary>The time granularity for scheduling this asset type, like "Day".</summary>
        public SchedulingResolutions SchedulingResolution
        {
            get { return schedulingResolution; }
            set { schedulingResolution = value; }
        }

        /// <summary>A list of <see cref="Asset"/>s to which this AssetType applies.</summary>
        /// <remarks>DO NOT USE. This is a mapping member, use <see cref="Assets"/> instead.</remarks>
        protected ISet<Asset> AssetsSet
        {
            get { if (assetsSet == null) assetsSet = new HashSet<Asset>(); return assetsSet; }
            // Clearing the wrapper forces Assets to wrap the newly mapped set.
            set { assetsSet = value; assets = null; }
        }

        /// <summary>
        /// A list of <see cref="Asset"/>s to which this AssetType applies.
        /// </summary>
        public TwoWaySet<Asset, AssetType> Assets
        {
            get
            {
                if (assets == null)
                    assets = new TwoWaySet<Asset, AssetType>(this, AssetsSet);
                return assets;
            }
        }

        /// <summary>Privileges for specific users of this asset type.</summary>
        /// <remarks>DO NOT USE. This is a mapping member, use <see cref="TransferPrivileges"/> instead.</remarks>
        protected ISet<TransferPrivilege> TransferPrivilegesSet
        {
            get { if (transferPrivilegesSet == null) transferPrivilegesSet = new HashSet<TransferPrivilege>(); return transferPrivilegesSet; }
            set { transferPrivilegesSet = value; transferPrivileges = null; }
        }

        /// <summary>Privileges for specific users of this asset type.</summary>
        public TwoWaySet<TransferPrivilege, AssetType> TransferPrivileges
        {
            get
            {
                if (transferPrivileges == null)
                    transferPrivileges = new TwoWaySet<TransferPrivilege, AssetType>(this, TransferPrivilegesSet);
                return transferPrivileges;
            }
        }

        #region auto-generated class members

        /// <summary>Determine equality based solely on identifying properties.</summary>
        /// <param name="obj">The object to compare against.</param>
        /// <returns><c>true</c> if equal, <c>false</c> if not.</returns>
        public override bool Equals(object obj)
        {
            var that = obj as AssetType;
            if (that == null) return false;
            if (Id == 0 && that.Id == 0) return this == that;
            return Id == that.Id;
        }

        /// <summary>Generates the hash code based on the identifier.</summary>
        /// <returns>the hash code based on the identifier</returns>
        public override int GetHashCode()
        {
            if (Id == 0) return base.GetHashCode();
            var hashString = MethodBase.GetCurrentMethod().DeclaringType.FullName + "#" + Id.ToString(NumberFormatInfo.InvariantInfo);
            return hashString.GetHashCode();
        }

        /// <summary>Provide a convenient string representation of this object.</summary>
        /// <returns>An appropriate string representation of the object.</returns>
        public override string ToString()
        {
            return Name;
        }
        #endregion

        public ICollection<Asset> GetAssetsAvailableForTransfer(DateTime start, DateTime? finish)
        {
            if (start < DateTime.Now)
                throw new ArgumentOutOfRangeException("start", start, "Cannot schedule a transfer in the past.");
            if (finish <= start)
                throw new ArgumentOutOfRangeException("finish", finish, "Finish date must be after the start date.");

            // Candidates are assets not in use at the start time.
            var availableAssets = Manager.Instance.GetAssetsInSomeUse(this, Uses.None, start);
            var assets = new List<Asset>(availableAssets.Count);
            foreach (var a in availableAssets)
            {
                var lastTransfer = a.LastTransfer;
                var startTransfer = a.GetActiveTransfer(start);
                // skip assets that change hands after the start (before the finish, if one is given)
                if (!(lastTransfer != null && !lastTransfer.Equals(startTransfer) && (finish == null || !Equals(a.GetActiveTransfer(finish.Value), startTransfer))))
                    assets.Add(a);
            }
            return assets;
        }


        /// <summary>
        /// Returns assets that are in use somewhere in the range, where every such use has a
        /// priority below the given one.
        /// </summary>
        internal ICollection<Asset> GetAssetsPreemptibleForTransfer(DateTime start, DateTime? finish, int priority)
        {
            if (start < DateTime.Now)
                throw new ArgumentOutOfRangeException("start", start, "Cannot schedule a transfer in the past.");
            if (finish <= start)
                throw new ArgumentOutOfRangeException("finish", finish, "Finish date must be after the start date.");

            var preemptibleAssets = new List<Asset>();
            foreach (var a in Assets)
            {
                var preemptible = true;
                // Assets with no in-use transfer in the range are not listed; they belong to the
                // available set instead.
                var affected = false; // whether any transfer in the range puts the asset in use
                foreach (var t in a.GetTransfersInRange(start, finish))
                {
                    if (t.Use == Uses.None)
                        continue;
                    affected = true;
                    // Equal priority cannot pre-empt; the requester's priority must be strictly
                    // higher.
                    if (t.Priority >= priority)
                    {
                        // t is not preemptible
                        preemptible = false;
                        break;
                    }
                }

                if (affected && preemptible)
                    preemptibleAssets.Add(a);
            }
            return preemptibleAssets;
        }

        /// <summary>
        /// Maps the parent link onto Vendor so vendor-side collections can update it.
        /// </summary>
        Vendor IParentReferencingNode<AssetType, Vendor>.Parent
        {
            get
            {
                return Vendor;
            }
            set
            {
                Vendor = value;
            }
        }

        ITwoWayCollection<Asset, AssetType> IReferenceableParent<Asset, AssetType>.ContainingCollection
        {
            get
            {
                return this.Assets;
            }
        }

        ITwoWayCollection<TransferPrivilege, AssetType> IReferenceableParent<TransferPrivilege, AssetType>.ContainingCollection
        {
            get
            {
                return TransferPrivileges;
            }
        }
    }
}
