using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.Net.Configuration;
using System.Net.Mail;
using System.Reflection;
using Iesi.Collections;
using Iesi.Collections.Generic;
using log4net;
using MyNHibernateContrib;
using MyNHibernateContrib.GenericCollections;
using MyNHibernateContrib.TwoWayCollections;

namespace Privodex.ZALRODEX.AssetMan.Logic
{
    /// <summary>A person who can use an asset management system.</summary>
    /// <remarks>
    /// This class encapsulates HQL named queries for database use.
    /// </remarks>
    /// <hibernate-mapping xmlns="urn:nhibernate-mapping-2.2"><class>
    ///  <cache usage="read-write" />
    ///  <id name="Id"><generator class="native" /></id>
    ///  <property name="Username" unique="true" />
    ///  <property name="StudentId" />
    ///  <property name="GivenName" length="50" />
    ///  <property name="Surname" length="50" />
    ///  <property name="Email" />
    ///  <property name="Telephone" />
    ///  <property name="UseShortMessage" />
    ///  <set name="RolesSet" table="User_Role" lazy="false" cascade="save-update">
    ///   <key column="UserId" />
    ///   <many-to-many class="Role" column="RoleId" />
    ///  </set>
    ///  <query name="FindUserByUsername">
    ///   <![CDATA[FROM User AS user WHERE lowercase(user.Username) = lowercase(:username)]]>
    ///  </query>
    /// </class></hibernate-mapping>
    public class User : IManyToManyNode<User, Role>
    {
        /// <summary>
        /// Stays 0 until NHibernate assigns the native-generated key; Equals and GetHashCode treat
        /// 0 as "not yet saved".
        /// </summary>
        private int id;
        /// <summary>
        /// Raw set that NHibernate maps to User_Role; code outside mapping should go through Roles
        /// instead.
        /// </summary>
        private ISet<Role> rolesSet;
        private ManyToManySet<Role, User> roles;
        private string username;
        private int studentId;
        private string givenName;
        private string surname;
        private string email;
        private string telephone;
        private bool useShortMessage;

        /// <summary>Create a new User instance.</summary>
        public User()
        {
            // do nothing
        }

        /// <summary>Create a new User instance.</summary>
        /// <param name="username">The User's username.</param>
        public User(string username) : this()
        {
            Username = username;
        }

        /// <summary>A unique identifier for the relationship.</summary>
        public int Id
        {
            get { return id; }
            private set { id = value; }
        }

        /// <summary>The underlying role set.</summary>
        /// <remarks>
        /// It is mapped to a many-to-many set in the mapping file.
        /// </remarks>
        protected ISet<Role> RolesSet
        {
            get { if (rolesSet == null) rolesSet = new HashSet<Role>(); return rolesSet; }
            // Clearing the wrapper makes the next Roles read wrap the set NHibernate just
            // assigned, not a stale one.
            set { rolesSet = value; roles = null; }
        }

        /// <summary>Roles assigned to this User. A many-to-many relationship.</summary>
        public ManyToManySet<Role, User> Roles
        {
            get 
            { 
                // The wrapper is built lazily over RolesSet, so it always reflects whatever set is
                // currently mapped.
                if (roles == null) 
                    roles = new ManyToManySet<Role, User>(this, RolesSet); 
                return roles; 
            }
        }

        /// <summary>The username for the user.</summary>
        public string Username
        {
            get { return username; }
            set { username = value; }
        }

        /// <summary>The unique student id, if known.</summary>
        public int StudentId
        {
            get { return studentId; }
            set { studentId = value; }
        }

        /// <summary>The user's given name, if known.</summary>
        public string GivenName
        {
            get { return givenName; }
            set { givenName = value; }
        }

        /// <summary>The user's surname, if known.</summary>
        public string Surname
        {
            get { return surname; }
            set { surname = value; }
        }

        /// <summary>The user's email address, if known.</summary>
        public string Email
        {
            get { return email; }
            set { email = value; }
        }

        /// <summary>The user's preferred phone number, if known.</summary>
        public string Telephone
        {
            get { return telephone; }
            set { telephone = value; }
        }

        /// <summary>Send an email message asynchronously.</summary>
        /// <param name="message">The message to send.</param>
        public void SendEmail(MailMessage message)
        {
            var smtp = new SmtpClient();
            // Mono's SmtpClient takes only the network settings from system.net/mailSettings, so a
            // pickup folder set there is applied here, as the .NET Framework does by itself.
            var settings = (SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp");
            if (settings != null && settings.DeliveryMethod == SmtpDeliveryMethod.SpecifiedPickupDirectory)
            {
                smtp.DeliveryMethod = settings.DeliveryMethod;
                smtp.PickupDirectoryLocation = settings.SpecifiedPickupDirectory.PickupDirectoryLocation;
            }
            smtp.SendCompleted += SendCompletedCallback;
            try
            {
                // The message is passed as user state so the completion callback can log and
                // dispose it and the client. Only errors raised while starting the send reach these
                // catch blocks, which dispose both; delivery failures arrive in SendCompletedCallback.
                smtp.SendAsync(message, message);
            }
            catch (SmtpFailedRecipientsException ex)
            {
                Log.ErrorFormat("The Email could not be delivered to {0}", ex.FailedRecipient);
                smtp.Dispose(); message.Dispose();
            }
            catch (SmtpException ex)
            {
                Log.ErrorFormat(ex.Message);
                smtp.Dispose(); message.Dispose();
            }
            catch (Exception ex)
            {
                Log.ErrorFormat(ex.Message);
                smtp.Dispose(); message.Dispose();
            }
        }

        #region Convenient auto-generated class members

        /// <summary>Provide a convenient string representation of this object.</summary>
        /// <returns>An appropriate string representation of the object.</returns>
        public override string ToString()
        {
            return Username;
        }

        /// <summary>Determine equality based solely on identifying properties.</summary>
        /// <param name="obj">The object to compare against.</param>
        /// <returns><c>true</c> if equal, <c>false</c> if not.</returns>
        public override bool Equals(object obj)
        {
            var that = obj as User;
            if (that == null) return false;
            // Two unsaved instances are equal only when they are the same reference, because both
            // ids are 0.
            if (Id == 0 && that.Id == 0) return this == that;
            return Id == that.Id;
        }

        /// <summary>Generates the hash code based on the identifier.</summary>
        /// <returns>the hash code based on the identifier</returns>
        public override int GetHashCode()
        {
            // The hash changes once an Id is assigned, so an unsaved User held in a hash set must
            // be re-added after saving.
            if (Id == 0) return base.GetHashCode();
            // Prefixing the type name keeps a User and another entity with the same Id from
            // sharing a hash string, e.g. "...Logic.User#7".
            var hashString = MethodBase.GetCurrentMethod().DeclaringType.FullName + "#" + Id.ToString(NumberFormatInfo.InvariantInfo);
            return hashString.GetHashCode();
        }

        #endregion


        /// <summary>
        /// Returns the aggregate of all the Privileges for the User
        /// </summary>
        public SystemPrivileges SystemPrivileges
        {
            get
            {
                // Combines the flags of every role, e.g. ControlAssets (0x01) and ProxyTransfer
                // (0x02) give 0x03.
                var priv = SystemPrivileges.None;
                foreach (Role r in Roles)
                    priv |= r.Privileges;
                return priv;
            }
        }

        /// <summary>
        /// Returns a value indicating whether the user has the specified privilege(s).
        /// </summary>
        /// <param name="privileges">The privilege or privileges to check for.</param>
        /// <returns>True if the user has ALL bits set in the privileges param, false otherwise.</returns>
        public bool HasSystemPrivilege(SystemPrivileges privileges)
        {
            // Every requested bit must be present; asking for None therefore always returns true.
            return (this.SystemPrivileges & privileges) == privileges;
        }

        /// <summary>
        /// Returns a value indicating whether the user has the specified transfer privilege(s) for an asset type.
        /// </summary>
        /// <param name="privileges">The privilege or privileges to check for.</param>
        /// <param name="assetType">The asset type to check against.</param>
        /// <returns><c>true</c> if the user has the privileges for the asset type, <c>false</c> otherwise.</returns>
        public bool HasTransferPrivilege(TransferPrivileges privileges, AssetType assetType)
        {
            // A priority of -1 means no role grants the privileges for this asset type.
            return GetTransferPriorityFor(assetType, privileges) >= 0;
        }

        /// <summary>
        /// Returns a value indicating whether the user has the specified privilege(s) on at least one asset.
        /// </summary>
        /// <param name="privileges">The privilege or privileges to check for.</param>
        /// <returns>True if the user has ALL bits set in the privileges param for at least one asset, false otherwise.</returns>
        public bool HasTransferPrivilegeAtAll(TransferPrivileges privileges)
        {
            foreach (Role r in Roles)
            {
                // A role's default privilege counts here even if that role has an explicit entry
                // for an asset type that overrides it.
                if ((r.DefaultPrivilege & privileges) == privileges)
                    return true;

                foreach (var p in r.TransferPrivileges)
                    if ((p.Privileges & privileges) == privileges)
                        return true;
            }
            return false; // if we get here, then the user doesn't have the queried privilege on anything
        }

        /// <summary>
        /// Returns the highest priority any role grants for the asset type with at least the given
        /// privileges, or -1 if none does. An explicit TransferPrivilege for the asset type
        /// replaces that role's default, even when the explicit entry lacks the bits. For example,
        /// role A has an explicit entry with priority 3 and role B a sufficient default with
        /// priority 5; the result is 5.
        /// </summary>
        public int GetTransferPriorityFor(AssetType assetType, TransferPrivileges minimumPrivileges)
        {
            if (assetType == null)
                throw new ArgumentNullException("assetType");
            int priority = -1;
            foreach (Role r in Roles)
            {
                bool containsAssetType = false;

                foreach (TransferPrivilege p in r.TransferPrivileges)
                {
                    if (assetType.Equals(p.AssetType))
                    {
                        containsAssetType = true;
                        if ((p.Privileges & minimumPrivileges) == minimumPrivileges)
                            priority = Math.Max(priority, p.Priority);
                    }
                }

                // The default applies only to roles with no explicit entry for this asset type.
                if (!containsAssetType && ((r.DefaultPrivilege & minimumPrivileges) == minimumPrivileges) && priority < r.DefaultPriority)
                    priority = Math.Max(priority, r.DefaultPriority);
            }
            return priority;
        }


        /// <summary>
        /// The current user takes possession of the specified asset.
        /// </summary>
        /// <param name="asset">The asset to take possession of.</param>
        /// <param name="when">The date to take possession of the asset.</param>
        /// <param name="where">The location to take possession of the asset.</param>
        /// <param name="use">How the asset will be used.</param>
        /// <param name="revert">When to check the asset back in.</param>
        /// <returns>The created transfer.</returns>
        public Transfer TakePossession(Asset asset, DateTime when, Location where, Uses use, DateTime? revert)
        {
            if (asset == null)
                throw new ArgumentNullException("asset");

            if (asset.AssetType == null)
                throw new InvalidOperationException(ExceptionStrings.AssetTypeMustBeSet);

            // make sure this user has the proper transfer privileges
            bool goodPriv = HasTransferPrivilege(TransferPrivileges.RequestTransfer, asset.AssetType);
            PolicyViolationException.ThrowUnless(goodPriv, this, ExceptionStrings.InsufficientPrivilegesToRequestTransfer, Username);


            Log.InfoFormat("User {0} is taking possession of asset {1}.", Username, asset.Id);
            // Index 0 is the primary transfer; an automatic check-in, if one was created, is at
            // index 1 and is not returned here.
            return PerformTransfer(this, asset, when, where, use, revert)[0];
        }

        public IList<Transfer> TakePossession(AssetType assetType, int count, DateTime when, Location where, Uses use, DateTime? revert)
        {
            ICollection<Asset> available;
            ICollection<Asset> preemptible;
            // Privilege and date checks happen inside; a user without RequestTransfer gets two
            // empty collections and so fails the count check below.
            GetPossessionOptions(assetType, when, revert, out available, out preemptible);

            // Fails before any transfer is created, so a short supply never leaves a partial
            // checkout.
            if (count > available.Count + preemptible.Count)
            {
                throw new ArgumentOutOfRangeException("count", count, "Not enough asset available for checkout");
            }

            var transfers = new List<Transfer>();
            // Free assets are used first; preemptible ones only make up the shortfall.
            foreach (var asset in available)
            {
                transfers.Add(TakePossession(asset, when, where, use, revert));
                if (transfers.Count >= count)
                    return transfers;
            }
            foreach (var asset in preemptible)
            {
                transfers.Add(TakePossession(asset, when, where, use, revert));
                if (transfers.Count >= count)
                    return transfers;
            }
            // Reached only if the collections yield fewer assets than their counts reported.
            throw new ApplicationException("Something really bad happened");
        }

        /// <summary>
        /// The current user performs a transfer by giving possession of an asset to another user.
        /// </summary>
        /// <param name="toWho">The user that will take possession of the asset.</param>
        /// <param name="asset">The asset to take possession of.</param>
        public Transfer TransferPossession(User toWho, Asset asset, DateTime when, Location where, Uses use, DateTime? revert)
        {
            if (toWho == null)
                throw new ArgumentNullException("toWho");

            if (asset == null)
                throw new ArgumentNullException("asset");

            if (asset.AssetType == null)
                throw new InvalidOperationException(ExceptionStrings.AssetTypeMustBeSet);

            // make sure this user can perform transfers
            bool goodPriv = HasSystemPrivilege(SystemPrivileges.ProxyTransfer);
            PolicyViolationException.ThrowUnless(goodPriv, this, ExceptionStrings.InsufficientPrivilegesToProxyTransfer);

            // make sure the target user can take possession of such an asset
            goodPriv = toWho.HasTransferPrivilege(TransferPrivileges.RequestTransfer, asset.AssetType);
            // The privilege is checked against the receiving user, but a failure is raised as this
            // user's violation.
            PolicyViolationException.ThrowUnless(goodPriv, this, ExceptionStrings.InsufficientPrivilegesToRequestTransfer, toWho.Username);

            Log.InfoFormat("User {0} is transferring possession of asset {2} to {1}.", Username, toWho.Username, asset.Id);
            return PerformTransfer(toWho, asset, when, where, use, revert)[0];
        }

        // helper function that creates the transfer and, for a check-out, the matching check-in transfer.
        protected virtual Transfer[] PerformTransfer(User toWho, Asset asset, DateTime when, Location where, Uses use, DateTime? revert)
        {
            if (toWho == null)
                throw new ArgumentNullException("toWho");

            if (asset == null)
                throw new ArgumentNullException("asset");

            if (asset.AssetType == null)
                throw new InvalidOperationException(ExceptionStrings.AssetTypeMustBeSet);

            // A check-out needs the transfer active at the start so the asset can be handed back
            // to that holder and location on the revert date.
            Transfer previousTransfer = asset.GetActiveTransfer(when), checkin = null;
            if (revert != null && previousTransfer == null)
                throw new ApplicationException(ExceptionStrings.CannotRevertFirstTransfer);

            var transfer = asset.Transfer(toWho, where); // the primary transfer for this method call
            transfer.When = when;
            transfer.Use = use;

            // The check-in restores the earlier holder, location and use at the revert time.
            if (revert != null) // this is a check-out/in type transfer so the asset will be transfered back to the previous user
            {
                checkin = asset.Transfer(previousTransfer.ResponsibleUser, previousTransfer.Where);
                checkin.Notes = "Automatically generated check-in transfer.";
                checkin.When = revert.Value;
                checkin.Use = previousTransfer.Use;
            }

            // The second element is null when no revert date was given.
            return new[] { transfer, checkin };
        }

        /// <summary>Approve a transfer for a User</summary>
        /// <param name="transfer">The transfer to approve.</param>
        public void ApproveTransfer(Transfer transfer)
        {
            if (transfer == null)
                throw new ArgumentNullException("transfer");
            // Approval is one-time; the approver is recorded and never overwritten here.
            if (transfer.ApprovedBy != null)
                throw new InvalidOperationException(string.Format(ExceptionStrings.TransferApprovedAlready, transfer.ApprovedBy));
            if (!transfer.IsApprovalRequired)
                throw new InvalidOperationException(string.Format(ExceptionStrings.TransferApprovalNotRequired, transfer.Id));

            bool hasValidPrivilege = HasTransferPrivilege(TransferPrivileges.ApproveTransfer, transfer.Asset.AssetType);
            PolicyViolationException.ThrowUnless(hasValidPrivilege, this, ExceptionStrings.InsufficientPrivilegesToApproveTransfer, Username, transfer.Id);

            transfer.ApprovedBy = this;
        }

        /// <summary>Verify a transfer for a User</summary>
        /// <param name="transfer">The transfer to verify.</param>
        public void VerifyTransfer(Transfer transfer)
        {
            if (transfer == null)
                throw new ArgumentNullException("transfer");
            if (transfer.VerifiedBy != null)
                throw new InvalidOperationException(string.Format(ExceptionStrings.TransferVerifiedAlready, transfer.VerifiedBy));
            if (!transfer.IsVerificationRequired)
                throw new InvalidOperationException(string.Format(ExceptionStrings.TransferVerificationNotRequired, transfer.Id));
            // Verification must follow approval whenever approval is required.
            if (transfer.IsApprovalRequired && transfer.ApprovedBy == null)
                throw new InvalidOperationException(string.Format(ExceptionStrings.TransferApprovalRequiredBeforeVerification, transfer.Id));

            // Privileges are checked per asset type of the transfer's asset.
            bool hasValidPrivilege = HasTransferPrivilege(TransferPrivileges.VerifyTransfer, transfer.Asset.AssetType);
            PolicyViolationException.ThrowUnless(hasValidPrivilege, this, ExceptionStrings.InsufficientPrivilegesToVerifyTransfer, Username, transfer.Id);

            transfer.VerifiedBy = this;
        }

        /// <summary>Cancel a transfer pair for a User</summary>
        /// <param name="checkout">The check-out transfer to cancel.</param>
        /// <param name="checkin">The check-in transfer that follows the check-out.</param>
        public void CancelTransferPair(Transfer checkout, Transfer checkin)
        {
            if (checkout == null)
                throw new ArgumentNullException("checkout");
            if (checkin == null)
                throw new ArgumentNullException("checkin");
            // The pair must be consecutive transfers, so cancelling both returns the asset to the
            // state before the check-out.
            if (!checkout.GetNextTransfer().Equals(checkin))
                throw new ArgumentException("The checkout transfer must immediately precede the checkin transfer.");
            if (checkout.GetPreviousTransfer() == null)
                throw new ArgumentException("The checkout transfer cannot be the first transfer for an asset.", "checkout");

            // Only the user who holds the check-out may cancel it; system privileges give no
            // override.
            bool validPrivilege = checkout.ResponsibleUser.Equals(this);
            PolicyViolationException.ThrowUnless(validPrivilege, this, ExceptionStrings.CannotCancelOtherUserTransfer, Username, checkout.ResponsibleUser.Username);

            // Both transfers are cancelled together so no orphan check-in remains.
            checkout.CanceledBy = this;
            checkin.CanceledBy = this;
        }


        public void GetPossessionOptions(AssetType assetType, DateTime start, DateTime? finish, out ICollection<Asset> available, out ICollection<Asset> preemptible)
        {
            if (assetType == null)
                throw new ArgumentNullException("assetType");
            // Compared against local time.
            if (start < DateTime.Now)
                throw new ArgumentOutOfRangeException("start", start, "Cannot schedule a transfer in the past.");
            // A null finish compares false here, so an open-ended request passes.
            if (finish <= start)
                throw new ArgumentOutOfRangeException("finish", finish, "Finish date must be after the start date.");

            // Transfers at or above this priority cannot be pre-empted by this user.
            var minimumPriority = GetTransferPriorityFor(assetType, TransferPrivileges.RequestTransfer);
            if (HasTransferPrivilege(TransferPrivileges.RequestTransfer, assetType))
            {
                available = assetType.GetAssetsAvailableForTransfer(start, finish);
                preemptible = assetType.GetAssetsPreemptibleForTransfer(start, finish, minimumPriority);
            }
            else
            {
                available = new List<Asset>(0);
                preemptible = new List<Asset>(0);
            }
        }


        /// <summary>Indicates whether to send SMS messages or email messages to the user.</summary>
        /// <remarks><c>true</c> indicates that SMS messages should be sent. <c>false</c> indicates that email should be used instead.</remarks>
        public bool UseShortMessage
        {
            get { return useShortMessage; }
            set { useShortMessage = value; }
        }

        private void SendCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            var message = (MailMessage)e.UserState;
            if (e.Error != null)
            {
                Log.ErrorFormat("[{0}] {1}", message.Headers, e.Error.ToString());
            }
            else
            {
                Log.InfoFormat("Message sent.");
            }
            // The message and the client are disposed on success and failure alike, so callers must
            // not reuse the message after SendEmail.
            message.Dispose();
            ((SmtpClient)sender).Dispose();
        }


        ManyToManySet<Role, User> IManyToManyNode<User, Role>.Collection
        {
            get
            {
                return this.Roles;
            }
        }

        /// <summary>
        /// One logger per declaring type.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }
}
