using System;
using System.Collections.Generic;
using System.Linq;
using MyNHibernateContrib;

namespace Privodex.ZALRODEX.AssetMan.Logic
{
    /// <summary>
    /// Data access and lookups for the logic layer, on top of the generic IDbMgr.
    /// </summary>
    public interface IManager : IDbMgr
    {
        /// <summary>The provider used to authenticate users on an external system.</summary>
        IUserProvider UserProvider { get; set; }

        /// <summary>Authenticate a username-password pair.</summary>
        /// <param name="username">Username of the user</param>
        /// <param name="password">Password for the given username</param>
        /// <returns>The <see cref="User"/> for the given username or <c>null</c> if no user was found or the authentication failed.</returns>
        User Authenticate(string username, string password);

        /// <summary>Retrieve a user by their username.</summary>
        /// <param name="username">The username to be looked up.</param>
        /// <returns>The <see cref="User"/> with the given username or <c>null</c> if no such user exists.</returns>
        User FindUserByUsername(string username);

        /// <summary>Retrieve a location by it's unique name.</summary>
        /// <param name="name">The name to be looked up.</param>
        /// <returns>The <see cref="Location"/> with the given name or <c>null</c> if no such location exists.</returns>
        Location FindLocationByName(string name);

        /// <summary>Retrieve a vendor by it's unique name.</summary>
        /// <param name="name">The name to be looked up.</param>
        /// <returns>The <see cref="Vendor"/> with the given name or <c>null</c> if no such vendor exists.</returns>
        Vendor FindVendorByName(string name);

        /// <summary>Retrieve a role by it's unique name.</summary>
        /// <param name="name">The name to be looked up.</param>
        /// <returns>The <see cref="Role"/> with the given name or <c>null</c> if no such role exists.</returns>
        Role FindRoleByName(string name);

        /// <summary>Retrieve a collection of assets that are at a given location for a given time.</summary>
        /// <param name="where">The location to search within.</param>
        /// <param name="when">The time to search, used for querying transfers.</param>
        /// <returns>A list of <see cref="Asset"/>s at the given location or an empty list if there are no assets there.</returns>
        ICollection<Asset> FindAssetByLocation(Location where, DateTime when);

        /// <summary>Retrieve an asset by its asset tag.</summary>
        /// <param name="tag">The tag to be looked up.</param>
        /// <returns>A list containing the <see cref="Asset"/> with the given tag or empty if no such asset exists.</returns>
        IList<Asset> FindAssetByAssetTag(String tag);

        /// <summary>Retrieve asset types whose name matches the given name.</summary>
        /// <param name="name">The name as a partial or complete string of characters.</param>
        /// <returns>A list of <see cref="AssetType"/>s matching the name.</returns>
        IList<AssetType> SearchAssetTypeByName(string name);

        /// <summary>Retrieve the asset type whose name matches the given name.</summary>
        /// <param name="name">The name as a partial or complete string of characters.</param>
        /// <returns>The <see cref="AssetType"/> matching the name.</returns>
        AssetType FindAssetTypeByName(string name);


        /// <summary>Returns the transfer that is active for the provided asset on the provided date.</summary>
        /// <param name="asset">The asset to search transfers for.</param>
        /// <param name="asOfDate">The date to compare dates against.</param>
        /// <returns>The <see cref="Transfer"/> that was active on the asOfDate or <c>null</c> if no transfer is active.</returns>
        Transfer GetActiveTransferForAsset(Asset asset, DateTime asOfDate);
        /// <summary>Returns the transfer immediately before the transfer that was active for the specified asof date.</summary>
        /// <param name="asset">The asset to query transfers for.</param>
        /// <param name="asOfDate">The date to compare transfer-dates against.</param>
        /// <returns>The previous transfer or <c>null</c> if there was no previous transfer.</returns>
        Transfer GetPastTransferNearestByDateForAsset(Asset asset, DateTime asOfDate);
         /// <summary>Return the list of transfers for the provided asset that altered its state in the specified date range.</summary>
        /// <param name="asset">The asset to query.</param>
        /// <param name="start">The start date for ranging.</param>
        /// <param name="finish">The finish date for ranging.</param>
        /// <returns>A list of transfers for this asset that occur during the specified date range.</returns>
        /// <remarks>A transfer is considered active if its Transfer <c>When</c> date is less than or equal to the end of the range. If the start is before
        /// the transfer and the finish is after the transfer, both are considered applicable since the state of the asset was altered during the time range.</remarks>
        IList<Transfer> GetTransfersForAssetInTimeRange(Asset asset, DateTime? start, DateTime? finish);

        /// <summary>Return all assets of the given asset type in use with any uses.</summary>
        /// <param name="assetType">AssetType to search for.</param>
        /// <param name="use">Uses usage constant to search for</param>
        /// <param name="asOfDate">the date to keep requested assets in use at</param>
        /// <returns>a collection of assets</returns>
        ICollection<Asset> GetAssetsInSomeUse(AssetType assetType, Uses use, DateTime asOfDate);

        /// <summary>Retrieves transfers for a given user.</summary>
        /// <param name="user">The user to look for transfers.</param>
        /// <returns>A list of transfers sorted by the relevant transfer date.</returns>
        IList<Transfer> FindTransfersByUser(User user);
        
        /// <summary>Retrieves active transfers for a given user.</summary>
        /// <param name="user">The user to look for transfers.</param>
        /// <returns>A list of active transfers sorted by <res>Transfer.When</res> and <res>Asset.Id</res>.</returns>
        IList<Transfer> FindActiveTransfersForUser(User user);

        /// <summary>Retrieves future transfers for a given user.</summary>
        /// <param name="user">The user to look for transfers.</param>
        /// <returns>A list of future transfers sorted by <res>Transfer.When</res> and <res>Asset.Id</res>.</returns>
        IList<Transfer> FindFutureTransfersForUser(User user);
    }

    /// <summary>
    /// An external authentication source; users it creates are given roles through the hints it
    /// returns.
    /// </summary>
    public interface IUserProvider
    {
        /// <summary>Authenticate the username and password.</summary>
        /// <param name="username">Username to authenticate.</param>
        /// <param name="password">Password to authenticate.</param>
        /// <returns><c>true</c> if authentication successful, <c>false</c> if not.</returns>
        bool Authenticate(string username, string password);

        /// <summary>Create a new User instance from the data source.</summary>
        /// <param name="username">Username that identifies the user to look up.</param>
        /// <param name="password">Password to use.</param>
        /// <param name="roleHints">Role hints to pass to the database to give appropriate privileges, if any.</param>
        /// <returns>The User that's been created.</returns>
        User CreateNewUser(string username, string password, out string roleHints);

    }
}
