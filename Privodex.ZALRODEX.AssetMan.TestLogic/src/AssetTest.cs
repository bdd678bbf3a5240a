using System;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using MyNHibernateContrib;
using Privodex.ZALRODEX.AssetMan.Logic;


namespace Privodex.ZALRODEX.AssetMan.TestLogic
{
    /// <summary>
    /// Test the logic in the Asset class.
    /// </summary>
    [TestClass]
	public class AssetTest : TestBase
	{
		
		
		#region AssetType property Tests


		/// <summary>Verify that AssetType is set when the asset is added to an AssetType.</summary>
        [TestMethod]
        public void AssetTypeTest()
		{
			// Adding through AssetType.Assets, not by setting Asset.AssetType, is what this test
			// checks: the collection's Add must set the back-reference.
			Asset asset = new Asset();
            AssetType assetType = new AssetType();
            assetType.Assets.Add(asset);
            Assert.AreSame(assetType, asset.AssetType,
                "AssetManLogic.Asset.AssetType was not set correctly in AssetType.cs.");
        }
        #endregion AssetType Property Tests

        #region IdentifyingDescription property Tests

        /// <summary>Verify that IdentifyingDescription implements the backing field properly.</summary>
        [TestMethod]
        public void AssetIdentifyingDescriptionTest()
        {
            Asset asset = new Asset();
            string identifyingDescription = "an identifying description";

            asset.IdentifyingDescription = identifyingDescription;
            Assert.AreEqual<string>(identifyingDescription, asset.IdentifyingDescription, 
                "AssetManLogic.Asset.IdentifyingDescription was not set properly");

        }

        #endregion IdentifyingDescription Property Tests

        #region SerialNumber property Tests
        /// <summary>Verify that SerialNumber implements the backing field properly.</summary>
        [TestMethod]
        public void AssetSerialNumberTest()
        {
            Asset asset = new Asset();
            string serialNumber = "123-45-321";

            asset.SerialNumber = serialNumber;
            Assert.AreEqual<string>(serialNumber, asset.SerialNumber, 
                "AssetManLogic.Asset.SerialNumber was not set properly");

        }
        #endregion SerialNumber Property Tests

        #region Tag property Tests
        /// <summary>Verify that Tag implements the backing field properly.</summary>
        [TestMethod]
        public void AssetTagTest()
        {
            Asset asset = new Asset();
            string tag = "1435786";

            asset.Tag = tag;
            Assert.AreEqual<string>(tag, asset.Tag, 
                "AssetManLogic.Asset.Tag was not set properly");

        }

        #endregion Tag Property Tests

        #region Transfers property Tests

        /// <summary>Verify correct initialization of Transfers.</summary>
        [TestMethod]
        public void TransferCountTest()
        {
            Asset asset = new Asset();
            Assert.AreEqual(0, asset.Transfers.Count);
            asset.Transfers.Add(new Transfer());
            Assert.AreEqual(1, asset.Transfers.Count);
        }
        #endregion Transfers Property Tests


        #region Transfer() Tests

        /// <summary>Verify simple successful transfer.</summary>
        [TestMethod]
		public void TransferTest() {
			// The asset is given a type first because Transfer throws InvalidOperationException
			// when AssetType is null, as TransferNullAssetTypeTest shows.
			Asset asset = new Asset();
			AssetType assetType = new AssetType();
			assetType.Assets.Add(asset);
			User user = new User();
			Location location = new Location();
			Transfer transfer = asset.Transfer(user, location);
			Assert.AreSame(user, transfer.ResponsibleUser);
			Assert.AreSame(location, transfer.Where);
			Assert.AreEqual(1, asset.Transfers.Count);
			// The loop only proves that every entry is the returned transfer; with the Count check
			// above, the collection holds exactly that one.
			foreach (Transfer tx in asset.Transfers) {
				Assert.AreSame(transfer, tx);
			}
		} // end TransferTest()


        /// <summary>Verify that argument null checks work.</summary>
        [ExpectedException(typeof(ArgumentNullException))]
        [TestMethod]
		public void TransferNullUserTest() {
			// This asset has no AssetType, so the null check on the user must run before the
			// AssetType check, or InvalidOperationException would be thrown instead.
			Asset asset = new Asset();
			asset.Transfer(null, new Location());
		} // end TransferNullUserTest()

        /// <summary>Verify that argument null checks work.</summary>
        [ExpectedException(typeof(ArgumentNullException))]
        [TestMethod]
		public void TransferNullLocationTest() {
			// As with the null user, the null location must be rejected before the missing
			// AssetType is detected.
			Asset asset = new Asset();
			asset.Transfer(new User(), null);
		} // end TransferNullLocationTest()

        /// <summary>
        /// Verify that this Asset cannot recieve the transfer if it has no AssetType.
        /// </summary>
        [ExpectedException(typeof(System.InvalidOperationException))]
        [TestMethod]
        public void TransferNullAssetTypeTest()
        {
            // Both arguments are non-null, so the only thing that can fail here is the missing
            // AssetType.
            Asset asset = new Asset();
            asset.Transfer(new User(), new Location());
        }
		#endregion Transfer() Tests

        #region Persistance Tests

        /// <summary>
        /// Very simplistic test of basic cascade behavior.
        /// </summary>
        [TestMethod]
        public void AssetPersistanceTest()
        {
            Asset insertedAsset = new Asset();
            insertedAsset.IdentifyingDescription = "an identifying description";
            insertedAsset.SerialNumber = "123-987-564";
            insertedAsset.Tag = "1234988765";
            AssetType assetType = new AssetType();
            // The asset is linked to a type because the persistence checks below read
            // persistedAsset.AssetType.Id.
            assetType.Assets.Add(insertedAsset); 
            insertedAsset.Transfers.Add(new Transfer());
            insertedAsset.Transfers.Add(new Transfer());

            // Only the asset is saved; the type and the two transfers reach the database only if
            // saving cascades to them.
            DbMgr.Save(insertedAsset);
            // Restarting the session clears the first-level cache, so Get reads from the database
            // instead of returning the object still in memory.
            DbMgr.RestartSession();
            Asset persistedAsset = DbMgr.Get<Asset>(insertedAsset.Id);
            // If the same reference came back, the asserts below would compare the object with
            // itself and prove nothing, so the result is inconclusive.
            if (insertedAsset == persistedAsset)
                Assert.Inconclusive("Unable to verify correct persistence because object references are the same.");

            Assert.AreEqual(insertedAsset.IdentifyingDescription, persistedAsset.IdentifyingDescription);
            Assert.AreEqual(insertedAsset.SerialNumber, persistedAsset.SerialNumber);
            Assert.AreEqual(insertedAsset.Tag, persistedAsset.Tag);

            // Types are compared by Id because the reloaded AssetType is a different instance from
            // the one in memory.
            Assert.AreEqual(insertedAsset.AssetType.Id, persistedAsset.AssetType.Id);
            Assert.AreEqual(insertedAsset.Transfers.Count, persistedAsset.Transfers.Count);
            
        }

        /// <summary>
        /// Similar to the previous test, but direct manipulations of the Transfers collection, that
        /// should be on-demand lazy loaded, are made and then compared.
        /// </summary>
        [TestMethod]
        public void AssetPersistanceLazyLoadingTransfersTest()
        {
            Asset insertedAsset = new Asset();
            AssetType assetType = new AssetType();
            assetType.Assets.Add(insertedAsset);
            DbMgr.Save(insertedAsset);
            DbMgr.RestartSession();
            Asset persistedAsset = DbMgr.Get<Asset>(insertedAsset.Id);
            if (insertedAsset == persistedAsset)
                Assert.Inconclusive("Unable to verify correct persistence because object references are the same.");
            // The transfers are added to a loaded, lazily initialised collection and are never
            // saved explicitly; they only count if the change is flushed when the session
            // restarts.
            persistedAsset.Transfers.Add(new Transfer());
            persistedAsset.Transfers.Add(new Transfer());
            // A second restart drops the instance, so the Count of 2 must come from a fresh load.
            DbMgr.RestartSession();
            persistedAsset = DbMgr.Get<Asset>(insertedAsset.Id);

            Assert.AreEqual(2, persistedAsset.Transfers.Count);
        }


        #endregion Persistance Tests

        #region MostRecentlyCompletedTransfer Property Tests

        /// <summary>
        /// Test the AssetMostRecentlyCompletedTransfer method and property with 
        /// an asset containing two Transfers, one of which is prior to 
        /// today and the second is today.  This should return the transfer 
        /// from today BECAUSE IT IS THE MOST RECENT TRANSFER THAT HAS OCCURED
        /// ON THIS WHICH WE KNOW BY COMPARING DATE.
        /// </summary>
        [TestMethod]
        public void AssetMostRecentlyCompletedTransferTest() 
        {
            Asset thisAsset = new Asset();
            Transfer earlierTransfer = new Transfer();
            Transfer now = new Transfer();
            // Dates are relative to Today, so the test does not depend on the day it runs, e.g.
            // Today minus 4 days versus Today itself.
            earlierTransfer.When = DateTime.Today.AddDays(-4);
            now.When = DateTime.Today;

            thisAsset.Transfers.Add(earlierTransfer);
            thisAsset.Transfers.Add(now);

            // The expected transfer is added last; putting it first would also check that the
            // result does not rely on insertion order.
            Assert.AreEqual(now, thisAsset.MostRecentlyCompletedTransfer);


        } // end AssetMostRecentlyCompletedTransferTest()


        /// <summary>
        /// Test the AssetMostRecentlyCompletedTransfer method and property with 
        /// an asset containing one Transfer that has not occured yet.  
        /// This should return null.
        /// </summary>
        [TestMethod]
        public void AssetMostRecentlyCompletedTransferHasNotOccuredTest()
        {
            Asset thisAsset = new Asset();
            Transfer laterTransfer = new Transfer();
            // Four days ahead is in the future, so no transfer has been completed and the result
            // is null even though the collection is not empty.
            laterTransfer.When = DateTime.Today.AddDays(4);

            thisAsset.Transfers.Add(laterTransfer);

            Assert.AreEqual<Transfer>(null, thisAsset.MostRecentlyCompletedTransfer);


        } // end AssetMostRecentlyCompletedTransferHasNotOccuredTest()


        /// <summary>
        /// Test the AssetMostRecentlyCompletedTransfer method and property with no Transfers -> result should be null
        /// </summary>
        [TestMethod]
        public void AssetMostRecentlyCompletedTransferNullTest()
        {
            Asset thisAsset = new Asset();

            // With an empty Transfers collection the property returns null instead of throwing.
            Assert.AreEqual<Transfer>(null, thisAsset.MostRecentlyCompletedTransfer);
        } // end AssetMostRecentlyCompletedTransferNullTest()


        #endregion

    }
}
