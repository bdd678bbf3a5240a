/*
 * Links one Role to one AssetType with a set of TransferPrivileges flags and an integer priority.
 * Both links have private setters. They are assigned only by the three-argument constructor or
 * through the explicit Parent members of the two IParentReferencingNode interfaces. Equality and
 * hashing follow the same Id-based rule as Asset and Role.
 */
using MyNHibernateContrib.TwoWayCollections;

namespace Privodex.ZALRODEX.AssetMan.Logic
{
	public class TransferPrivilege :
		IParentReferencingNode<TransferPrivilege, AssetType>, 
		IParentReferencingNode<TransferPrivilege, Role>
	{
		private AssetType assetType;
		private Role role;
		private TransferPrivileges privileges;
		private int priority;
		private int id;

		public TransferPrivilege()
		{}

		public TransferPrivilege(AssetType assetType, Role role, TransferPrivileges privileges)
			: this()
		{
			this.AssetType = assetType;
			this.Role = role;
			this.Privileges = privileges;
		}

		public virtual AssetType AssetType
		{
			get { return assetType; }
			private set { assetType = value; }
		}

		AssetType IParentReferencingNode<TransferPrivilege, AssetType>.Parent
		{
			get { return AssetType; }
			// Routes the interface's setter to the private AssetType setter; the Role link below
			// works the same way.
			set { AssetType = value; }
		}

		public virtual Role Role
		{
			get { return role; }
			private set { role = value; }
		}

		Role IParentReferencingNode<TransferPrivilege, Role>.Parent
		{
			get { return Role; }
			set { Role = value; }
		}

		public virtual TransferPrivileges Privileges
		{
			get { return privileges; }
			set { privileges = value; }
		}

		public virtual int Priority
		{
			get { return priority; }
			set { priority = value; }
		}

		public override bool Equals(object obj)
		{
			TransferPrivilege other = obj as TransferPrivilege;
			if (other == null) { return false; }
			// With Id 0 on both sides, instances compare by reference. Otherwise only Id counts,
			// so two links with equal Id but different roles or asset types are equal.
			if (this.Id == 0 && other.Id == 0) { return this == other; }
			else { return this.Id == other.Id; }
		}

		public override int GetHashCode()
		{
			if (this.Id == 0) { return base.GetHashCode(); }
			// The hash string is the full type name, "#", and the Id in invariant format, so the
			// result does not depend on the current culture.
			string hashCodeString = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
									+ "#" + this.Id.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
			return hashCodeString.GetHashCode();
		}

		public virtual int Id
		{
			get { return id; }
			set { id = value; }
		}
	}
}
