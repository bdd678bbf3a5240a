/*
 * Models a role that groups users and carries system privileges, per-asset-type transfer
 * privileges and default values. Users are kept in a many-to-many set and TransferPrivileges in a
 * two-way set. Each of these wraps a plain backing set that is created empty on first read.
 * Assigning either backing set through its protected setter clears the cached wrapper, so the
 * wrapper is rebuilt around the new set. The explicit interface members hand out these same
 * wrappers. Equality and hashing go by Id once it is nonzero.
 */
using System.Collections.Generic;
using MyNHibernateContrib.GenericCollections;
using MyNHibernateContrib.TwoWayCollections;

namespace Privodex.ZALRODEX.AssetMan.Logic
{
	public class Role :
		IReferenceableParent<TransferPrivilege, Role>,
		IManyToManyNode<Role, User>
	{
		private int id;
		private string name;

		private ISet<User> usersSet;
		private ManyToManySet<User, Role> users;

		private SystemPrivileges privileges;

		private ISet<TransferPrivilege> transferPrivilegesSet;
		private TwoWaySet<TransferPrivilege, Role> transferPrivileges;

		private string hint;
		/// <summary>
		/// Exposed through DefaultPrivilege and DefaultPriority; this class stores them but does
		/// not copy them into TransferPrivileges itself.
		/// </summary>
		private TransferPrivileges defaultTransferPrivilege;
		private int defaultTransferPriority;

		public Role()
		{}

		public Role(string name)
			: this()
		{
			Name = name;
		}

		/// <summary>
		/// Gets the unique role id.
		/// </summary>
		public virtual int Id
		{
			get { return id; }
			private set { id = value; }
		}

		/// <summary>
		/// Gets or sets the name of this instance.
		/// </summary>
		public string Name
		{
			get { return name; }
			set { name = value; }
		}

		protected ISet<User> UsersSet
		{
			get
			{
				if (usersSet == null) { usersSet = new HashSet<User>(); }
				return usersSet;
			}

			set
			{
				usersSet = value;
				// Clearing the wrapper forces Users to wrap the newly assigned set on its next
				// read.
				users = null;
			}
		}

		public ManyToManySet<User, Role> Users
		{
			get
			{
				if (users == null) { users = new ManyToManySet<User, Role>(this, UsersSet); }
				return users;
			}
		}
		
		public virtual SystemPrivileges Privileges
		{
			get { return privileges; }
			set { privileges = value; }
		}

		protected ISet<TransferPrivilege> TransferPrivilegesSet
		{
			get
			{
				if (transferPrivilegesSet == null) { transferPrivilegesSet = new HashSet<TransferPrivilege>(); }
				return transferPrivilegesSet;
			}

			set
			{
				transferPrivilegesSet = value;
				// Same reset as for users, so TransferPrivileges never keeps wrapping a replaced
				// set.
				transferPrivileges = null;
			}
		}

		public TwoWaySet<TransferPrivilege, Role> TransferPrivileges
		{
			get
			{
				if (transferPrivileges == null) { transferPrivileges = new TwoWaySet<TransferPrivilege, Role>(this, TransferPrivilegesSet); }
				return transferPrivileges;
			}
		}

		ITwoWayCollection<TransferPrivilege, Role> IReferenceableParent<TransferPrivilege, Role>.ContainingCollection
		{
			get { return this.TransferPrivileges; }
		}

		ManyToManySet<User, Role> IManyToManyNode<Role, User>.Collection
		{
			get { return this.Users; }
		}

		public virtual string Hint
		{
			get { return hint; }
			set { hint = value; }
		}

		public virtual TransferPrivileges DefaultPrivilege
		{
			get { return defaultTransferPrivilege; }
			set { defaultTransferPrivilege = value; }
		}

		public virtual int DefaultPriority
		{
			get { return defaultTransferPriority; }
			set { defaultTransferPriority = value; }
		}

		public override bool Equals(object obj)
		{
			Role other = obj as Role;
			if (other == null) { return false; }
			// Roles with Id 0 are equal only by reference, and never equal a role with a nonzero
			// Id.
			if (this.Id == 0 && other.Id == 0) { return this == other; }
			else { return this.Id == other.Id; }
		}

		public override int GetHashCode()
		{
			if (this.Id == 0) { return base.GetHashCode(); }
			// Uses the declaring type Role, so derived instances with the same Id share a hash
			// code. Name plays no part in the hash.
			string hashCodeString = System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName
									+ "#" + this.Id.ToString(System.Globalization.NumberFormatInfo.InvariantInfo);
			return hashCodeString.GetHashCode();
		}

		public override string ToString()
		{
			// Returns the name as given, which stays null for a role built with the parameterless
			// constructor until Name is set.
			return Name;
		}

	} // class
} // namespace
