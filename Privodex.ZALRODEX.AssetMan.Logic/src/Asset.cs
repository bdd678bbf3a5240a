/*
 * Models a tracked asset that belongs to one AssetType and owns a collection of Transfer records.
 * Transfers live in a plain backing set that is created on first use. A TwoWaySet owned by this
 * asset wraps that set, and Transfer() adds each new record through the wrapper. Date-based
 * lookups go to Manager.Instance, while MostRecentlyCompletedTransfer scans the in-memory set
 * itself. Equality and hashing go by Id once it is nonzero, and by reference before that.
 */
using System;
using System.Collections.Generic;
using MyNHibernateContrib.GenericCollections;
using MyNHibernateContrib.TwoWayCollections;

namespace Privodex.ZALRODEX.AssetMan.Logic
{
	public class Asset :
		IParentReferencingNode<Asset, AssetType>,
		IReferenceableParent<Transfer, Asset>
	{
		private string serialNumber;
		private int id;
		private string tag;
		private AssetType assetType;
		private string identifyingDescription;

		/// <summary>
		/// Backing set for Transfers. It can be replaced through TransfersSet, and it is created
		/// empty on first read when null.
		/// </summary>
		private ISet<Transfer> transfersSet;
		private TwoWaySet<Transfer, Asset> transfers;

		public Asset()
		{}

		public virtual string SerialNumber
		{
			get { return serialNumber; }
			set { serialNumber = value; }
		}

		/// <summary>
		/// Gets the unique id of this Asset.
		/// </summary>
		public virtual int Id
		{
			get { return id; }
			private set { id = value; }
		}

		public virtual string Tag
		{
			get { return tag; }
			set { tag = value; }
		}

		public virtual AssetType AssetType
		{
			get { return assetType; }
			private set { assetType = value; }
		}

		AssetType IParentReferencingNode<Asset, AssetType>.Parent
		{
			get { return AssetType; }
			set { AssetType = value; }
		}

		public virtual string IdentifyingDescription
		{
			get { return identifyingDescription; }
			set { identifyingDescription = value; }
		}

		protected ISet<Transfer> TransfersSet
		{
			get
			{
				if (transfersSet == null) { transfersSet = new HashSet<Transfer>(); }
				return transfersSet;
			}

			set
			{
				transfersSet = value;
				// Dropping the cached wrapper makes Transfers rebuild it around the newly assigned
				// set; without this it would keep wrapping the old one.
				transfers = null;
			}
		}

		public TwoWaySet<Transfer, Asset> Transfers
		{
			get
			{
				if (transfers == null) { transfers = new TwoWaySet<Transfer, Asset>(this, TransfersSet); }
				return transfers;
			}
		}

		ITwoWayCollection<Transfer, Asset> IReferenceableParent<Transfer, Asset>.ContainingCollection
		{
			get { return this.Transfers; }
		}

		public Transfer MostRecentlyCompletedTransfer
		{
			get
			{
				// Starts at DateTime's default value (MinValue), so any completed transfer with a
				// later When can win. An empty set, or one with no completed transfer, returns
				// null.
				DateTime asOf = new DateTime();
				Transfer mostRecent = null;
				foreach (Transfer transfer in Transfers)
				{
					// The strict comparison keeps the first transfer seen among equal times. With
					// completed transfers at t1 and t2 and an uncompleted one at t3 (t1<t2<t3), t2
					// is returned.
					if (transfer.When > asOf && transfer.HasOccurred)
					{
						asOf = transfer.When;
						mostRecent = transfer;
					}
				}

				return mostRecent;
			}
		}

		public Transfer LastTransfer
		{
			// MaxValue asks for the transfer that is active at the latest representable moment.
			get { return GetActiveTransfer(DateTime.MaxValue); }
		}

		public Transfer GetActiveTransfer(DateTime asOfDate)
		{
			return Manager.Instance.GetActiveTransferForAsset(this, asOfDate);
		}

		public Transfer GetPastTransferNearestByDate(DateTime asOfDate)
		{
			return Manager.Instance.GetPastTransferNearestByDateForAsset(this, asOfDate);
		}

		public IList<Transfer> GetTransfersInRange(DateTime? start, DateTime? finish)
		{
			return Manager.Instance.GetTransfersForAssetInTimeRange(this, start, finish);
		}

		public Transfer Transfer(User who, Location where)
		{
			if (who == null) { throw new ArgumentNullException("who"); }
			if (where == null) { throw new ArgumentNullException("where"); }
			// All three checks run before the Transfer is created, so a failed call leaves
			// Transfers unchanged.
			if (this.AssetType == null) { throw new InvalidOperationException(ExceptionStrings.AssetTypeMustBeSet); }

			Transfer transfer = new Transfer();
			transfer.ResponsibleUser = who;
			transfer.Where = where;
			Transfers.Add(transfer);
			return transfer;
		}

		public override bool Equals(object obj)
		{
			Asset other = obj as Asset;
			if (other == null) { return false; }
			// Id 0 marks an object with no assigned id. Two such objects are equal only if they
			// are the same instance, and one with Id 0 never equals one with a nonzero Id.
			if (this.Id == 0 && other.Id == 0) { return this == other; }
			else { return this.Id == other.Id; }
		}

		public override int GetHashCode()
		{
			if (this.Id == 0) { return base.GetHashCode(); }
			// DeclaringType is Asset even when called on a derived instance, so derived objects
			// with the same Id hash alike. For Id 42 the hashed string is the full type name
			// followed by "#42".
			string hashCodeString = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
									+ "#" + this.Id.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
			return hashCodeString.GetHashCode();
		}

	} // class
} // namespace end
