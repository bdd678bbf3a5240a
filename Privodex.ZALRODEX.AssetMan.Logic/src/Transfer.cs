using System;
using System.Globalization;
using System.Reflection;
using MyNHibernateContrib.TwoWayCollections;

namespace Privodex.ZALRODEX.AssetMan.Logic
{
    /// <summary>
    /// A move of one asset to a location for a user at time When. Whether it is active depends on
    /// cancellation, verification and its neighbours in Asset.Transfers.
    /// </summary>
    public class Transfer : IParentReferencingNode<Transfer, Asset>
    {
        private int id;
        private Asset asset; // parent
        /// <summary>
        /// New transfers default to the moment of creation, so they take effect at once unless When
        /// is reset.
        /// </summary>
        private DateTime when = DateTime.Now;
        private string notes;
        private Location where;
        private User canceledBy;
        private User approvedBy;
        private User verifiedBy;
        private User responsibleUser;
        private Uses use;

        public Transfer() { }

        public int Id { get { return id; } private set { id = value; } }
        public virtual Asset Asset { get { return asset; } private set { asset = value; } }
        public DateTime When { get { return when; } set { when = value; } }
        public string Notes { get { return notes; } set { notes = value; } }
        public Location Where { get { return where; } set { where = value; } }
        public User CanceledBy
        {
            get { return canceledBy; }
            protected internal set { canceledBy = value; }
        }

        /// <summary>
        /// Gets or sets the user who approved this transfer.
        /// </summary>
        /// <value>The user who approved the transfer, or <c>null</c> if there was no approval.</value>
        public User ApprovedBy
        {
            get { return approvedBy; }
            set
            {
                if (value != null)
                {
                    // The approver's privilege is checked against the asset's type, so Asset and
                    // its type must be set before a non-null approver. Clearing to null needs
                    // neither.
                    if (Asset == null)
                        throw new InvalidOperationException(
                            string.Format(CultureInfo.InvariantCulture,
                                ExceptionStrings.AttributeMustBeSetFirst, "Transfer.Asset"));
                    if (Asset.AssetType == null)
                        throw new InvalidOperationException(
                            string.Format(CultureInfo.InvariantCulture,
                                ExceptionStrings.AttributeMustBeSetFirst, "Transfer.Asset.AssetType"));

                    PolicyViolationException.ThrowUnless(
                        value.HasTransferPrivilege(TransferPrivileges.ApproveTransfer, Asset.AssetType),
                        value, ExceptionStrings.InsufficientPrivilegesToApproveTransfer);
                }

                approvedBy = value;
            }
        }
        /// <summary>
        /// Gets or sets the user who verified this transfer.
        /// </summary>
        /// <value>The user who verified the transfer, or <c>null</c> if there was no verification yet.</value>
        public User VerifiedBy
        {
            get { return verifiedBy; }
            set
            {
                if (value != null)
                {
                    if (Asset == null)
                        throw new InvalidOperationException(
                            string.Format(CultureInfo.InvariantCulture,
                                ExceptionStrings.AttributeMustBeSetFirst, "Transfer.Asset"));
                    if (Asset.AssetType == null)
                        throw new InvalidOperationException(
                            string.Format(CultureInfo.InvariantCulture,
                                ExceptionStrings.AttributeMustBeSetFirst, "Transfer.Asset.AssetType"));
                    // Verification is accepted only for a real change of location from the
                    // previous transfer. Otherwise setting a verifier throws.
                    if (!IsVerificationRequired)
                        throw new InvalidOperationException(ExceptionStrings.VerificationIsNotRequired);

                    PolicyViolationException.ThrowUnless(
                        value.HasTransferPrivilege(TransferPrivileges.VerifyTransfer, Asset.AssetType),
                        value, ExceptionStrings.NotAuthorizedToVerifyTransfers);
                }

                verifiedBy = value;
            }
        }
        public User ResponsibleUser
        {
            get { return responsibleUser; }
            set { responsibleUser = value; }
        }

        #region Business/domain logic

        /// <summary>
        /// Determines whether this transfer has occurred.
        /// </summary>
        /// <value>
        /// A <see cref="bool" /> value indicating whether <see cref="When" />
        /// comes before the current date time and the transfer is verified where required.
        /// </value>
        public bool HasOccurred
        {
            // An unverified move to a new location has not occurred even once its date has passed,
            // so it can still be canceled; a transfer of no asset has not occurred either.
            get { return Asset != null && When < DateTime.Now &&
                (!IsVerificationRequired || HasBeenVerified); }
        }

        /// <summary>
        /// Determines whether this transfer is scheduled to occur in the future, and not yet verified.
        /// </summary>
        /// <value>A <see cref="bool" /> value.</value>
        public bool IsInFuture
        {
            get { return When > DateTime.Now && !HasBeenVerified; }
        }

        /// <summary>
        /// Determines whether this transfer is the currently active transfer for the asset.
        /// </summary>
        public bool IsActive
        {
            get
            {
                return Asset != null && Equals(Asset.GetActiveTransfer(DateTime.Now), this);
            }
        }

        /// <summary>
        /// Prevents this transfer from happening.
        /// </summary>
        /// <param name="cancelingUser">Who is trying to cancel this transfer.</param>
        /// <exception cref="ArgumentNullException"><paramref name="cancelingUser" /> is <c>null</c>.</exception>
        /// <exception cref="PolicyViolationException">The given user is either not allowed
        /// to cancel this transfer, or this transfer has already happened.</exception>        
        public void Cancel(User cancelingUser)
        {
            if (cancelingUser == null)
                throw new ArgumentNullException("cancelingUser");

            PolicyViolationException.ThrowIf(HasOccurred,
                cancelingUser, ExceptionStrings.CannotCancelPastTransfer);

            // Canceling a user's own transfer needs no priority. Anyone else needs an approve
            // priority strictly greater than the owner's request priority, so equal priorities are
            // refused.
            if (ResponsibleUser != null && !ResponsibleUser.Equals(cancelingUser))
            {
                // Needs Asset to be set here; a null Asset throws a NullReferenceException rather
                // than a policy error.
                int canceling = cancelingUser.GetTransferPriorityFor(Asset.AssetType,
                    TransferPrivileges.ApproveTransfer);
                int transferPri = ResponsibleUser.GetTransferPriorityFor(Asset.AssetType,
                    TransferPrivileges.RequestTransfer);

                PolicyViolationException.ThrowUnless(canceling > transferPri, cancelingUser,
                    ExceptionStrings.CancelingUserHasInsufficientPriority, cancelingUser,
                    canceling, transferPri);
            }

            CanceledBy = cancelingUser;
        }

        /// <summary>
        /// Indicates whether this transfer has been verified.
        /// </summary>
        /// <value>
        /// <c>true</c> if <see cref="VerifiedBy" /> is not <c>null</c>, otherwise <c>false</c>.
        /// </value>
        /// <remarks>
        /// When creating new transfers, you can not use this property to check whether
        /// you can create a transfer, because the new transfer of an asset
        /// will have no verification yet, and verification doesn't always
        /// require a user.
        /// </remarks>
        public bool HasBeenVerified
        {
            get { return VerifiedBy != null; }
        }

        /// <summary>
        /// Indicates whether this transfer needs to be verified.
        /// </summary>
        /// <value>
        /// <c>true</c> if there is already a previous transfer for the asset,
        /// and the location value has been specified and it differs from the
        /// location of the previous transfer, otherwise <c>false</c>.
        /// </value>
        public bool IsVerificationRequired
        {
            get
            {
                Transfer lastTransfer = GetPreviousTransfer();
                // Locations are compared by reference, so two separate Location objects with the
                // same name still require verification. The first transfer of an asset never needs
                // it.
                return Where != null && lastTransfer != null &&
                    !object.ReferenceEquals(lastTransfer.Where, Where);
            }
        }

        /// <summary>
        /// Indicates whether this transfer needs approval.
        /// </summary>
        /// <value>
        /// <c>true</c> if none of the roles of <see cref="ResponsibleUser" /> includes
        /// <see cref="TransferPrivileges.ApproveTransfer" /> for the asset's type,
        /// otherwise <c>false</c>.
        /// </value>
        public bool IsApprovalRequired
        {
            get
            {
                if (ResponsibleUser == null)
                    throw new InvalidOperationException("ResponsibleUser must be set first.");
                if (Asset == null)
                    throw new InvalidOperationException("Asset must be set first.");

                // Only a privilege entry for this exact asset type counts. A role-wide
                // DefaultPrivilege is not consulted here.
                foreach (Role role in ResponsibleUser.Roles)
                    foreach (TransferPrivilege tp in role.TransferPrivileges)
                        if (tp.AssetType.Equals(Asset.AssetType) &&
                                (tp.Privileges & TransferPrivileges.ApproveTransfer) ==
                                TransferPrivileges.ApproveTransfer)
                            return false;

                return true;
            }
        }

        public Uses Use
        {
            get { return use; }
            set { use = value; }
        }

      /// <summary>
      /// Gets the priority for this transfer.
      /// </summary>
      /// <value>A <see cref="System.Int32" /> value describing the priority
      /// of this transfer.</value>
        public int Priority
        {
            get
            {
                // A transfer missing its user, asset or type gets priority 0 instead of throwing.
                return (ResponsibleUser == null || Asset == null || Asset.AssetType == null) ? 0 :
                    ResponsibleUser.GetTransferPriorityFor(Asset.AssetType, TransferPrivileges.RequestTransfer);
            }
        }

        
        //return the transfer before this one, or null if there isn't one
        public Transfer GetPreviousTransfer()
        {
            if (Asset == null)
                throw new InvalidOperationException("Asset must be set first.");

            Transfer previousTransfer = null;
            foreach (Transfer transfer in Asset.Transfers)
            {
                //skip yourself!
                if (object.ReferenceEquals(transfer, this)) continue;

                // Strictly earlier by When, ignoring cancellation. A transfer with the same When
                // as this one is never chosen as previous or next.
                if(transfer.When < When && (previousTransfer == null || transfer.When>previousTransfer.When)) 
                    previousTransfer = transfer;
            }
            return previousTransfer;
        }
        public Transfer GetNextTransfer()
        {
            if (Asset == null)
                throw new InvalidOperationException("Asset must be set first.");

            Transfer nextTransfer = null;
            foreach (Transfer transfer in Asset.Transfers)
            {
                //skip yourself!
                if (object.ReferenceEquals(transfer, this)) continue;

                if (transfer.When > When && (nextTransfer == null || transfer.When < nextTransfer.When))
                    nextTransfer = transfer;
            }
            return nextTransfer;
        }

        #endregion

        public override bool Equals(object obj)
        {
            Transfer transfer = obj as Transfer;
            if (transfer == null)
                return false;

            // we are not having 0-value autoincrement generated Ids, so this should be OK for setting up a dictionary
            if (Id == 0 && transfer.Id == 0)
                return object.ReferenceEquals(this, transfer);

            return Id == transfer.Id;
        }

        public override int GetHashCode()
        {
            if (Id == 0)
                return base.GetHashCode();

            // The hash is built from the type name and Id, so it matches Equals once saved. It
            // changes when an Id is assigned, so an object hashed while unsaved is lost in a hash
            // set after its Save.
            string key = MethodBase.GetCurrentMethod().DeclaringType.FullName + "#" + 
                Id.ToString(NumberFormatInfo.InvariantInfo);
            return key.GetHashCode();
        }

        /// <summary>
        /// Lets the two-way collection set the asset when a transfer is added to Asset.Transfers,
        /// since the Asset setter is private.
        /// </summary>
        Asset IParentReferencingNode<Transfer, Asset>.Parent { get { return Asset; } set { Asset = value; } }
    }
}
