/*
 * Unit tests for AssetType: the property tests set a value on a fresh object and read it back, and
 * the persistence tests save an object graph through DbMgr and check what comes back. The
 * persistence tests call RestartSession between saving and loading, so that Get must return new
 * instances built from stored data. Reloaded objects are compared field by field or through
 * Equals, never by reference.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Privodex.ZALRODEX.AssetMan.Logic;
using MyNHibernateContrib;
using System.Collections.Generic;
using System.Diagnostics;

namespace Privodex.ZALRODEX.AssetMan.TestLogic
{
    [TestClass]
    public class AssetTypeTest : TestBase
    {
        #region Test properties
        [TestMethod]
        public void IsMovableTest()
        {
            AssetType assetType = new AssetType();

            // Negating the current value makes the assignment a real change whatever the default
            // is, so a setter that ignores its input would fail the assertion.
            bool isMovable = !assetType.IsMovable;
            assetType.IsMovable = isMovable;

            Assert.AreEqual(isMovable, assetType.IsMovable, "AssetManLogic.AssetType.IsMovable was not set correctly.");
        }
        [TestMethod]
        public void DescriptionTest()
        {
            AssetType assetType = new AssetType();

            string description = "some description";
            assetType.Description = description;

            Assert.AreEqual(description, assetType.Description, "AssetManLogic.AssetType.Description was not set correctly.");
        }
        [TestMethod]
        public void ModelTest()
        {
            AssetType assetType = new AssetType();

            string model = "some model";
            assetType.Model = model;

            Assert.AreEqual(model, assetType.Model, "AssetManLogic.AssetType.Model was not set correctly.");
        }
        [TestMethod]
        public void NameTest()
        {
            AssetType assetType = new AssetType();

            string name = "some name";
            assetType.Name = name;

            Assert.AreEqual(name, assetType.Name, "AssetManLogic.AssetType.Name was not set correctly.");
        }
        [TestMethod]
        public void VendorTest()
        {
            AssetType assetType = new AssetType();
            Vendor vendor = new Vendor();
            // No setter is called on assetType: the test expects adding it to the vendor's
            // AssetTypes collection to set its Vendor back-reference to that vendor.
            vendor.AssetTypes.Add(assetType);

            Assert.AreSame(vendor, assetType.Vendor, "AssetManLogic.AssetType.Vendor was not set correctly.");
        }

        [TestMethod]
        public void AssetTypePersistenceTest()
        {
            Role role = new Role();
            role.Name = "some role";

            AssetType assetType = new AssetType();
            assetType.Name = "test";
            assetType.Description = "test";

            // One privilege is linked from both the asset type and the role, so saving the graph
            // must store it once, shared by both owners.
            TransferPrivilege tp = new TransferPrivilege();
            assetType.TransferPrivileges.Add(tp);
            role.TransferPrivileges.Add(tp);

            // If Day were already the default, the reload check below would pass even if
            // the value were never stored.
            Debug.Assert(assetType.SchedulingResolution != SchedulingResolutions.Day, "Not good persistence since this is the default setting.");
            assetType.SchedulingResolution = SchedulingResolutions.Day;

            Asset asset1 = new Asset();
            Asset asset2 = new Asset();
            asset1.SerialNumber = "123";
            asset2.SerialNumber = "345";
            assetType.Assets.Add(asset1);
            assetType.Assets.Add(asset2);

            Vendor vendor = new Vendor();
            vendor.AssetTypes.Add(assetType);

            // Only the vendor is passed to Save; the asset type, its assets and its privilege are
            // reached through collections, so the test expects the save to carry through them.
            DbMgr.Save(vendor);
            // Without a fresh session, Get could return the cached instances, and the comparisons
            // below would compare objects with themselves.
            DbMgr.RestartSession();

            AssetType fromDB = DbMgr.Get<AssetType>(assetType.Id);
            // A reference match means the object came back from a cache and not from storage, so
            // the result is marked inconclusive and not passed.
            if (assetType == fromDB)
                Assert.Inconclusive("Unable to verify correct persistence because object references are the same.");

            Assert.AreEqual(assetType.Name, fromDB.Name);
            Assert.AreEqual(assetType.Description, fromDB.Description);
            Assert.AreEqual(assetType.SchedulingResolution, fromDB.SchedulingResolution);

            // Each asset and the vendor are loaded by their own Id, which is only meaningful
            // because the cascaded save gave them identifiers.
            Asset fa1 = DbMgr.Get<Asset>(asset1.Id);
            Asset fa2 = DbMgr.Get<Asset>(asset2.Id);
            Vendor fv = DbMgr.Get<Vendor>(vendor.Id);
            Assert.AreEqual(vendor.Id, fv.Id);
            Assert.AreEqual(asset1.SerialNumber, fa1.SerialNumber);
            Assert.AreEqual(asset2.SerialNumber, fa2.SerialNumber);
            Assert.AreEqual(assetType.TransferPrivileges.Count, fromDB.TransferPrivileges.Count);
            // After the session restart, t is a different instance from tp, so this passes only
            // through the privilege type's Equals, not through reference identity.
            foreach (TransferPrivilege t in fromDB.TransferPrivileges)
                Assert.AreEqual(tp, t);
        }

        [TestMethod]
        public void AssetCollectionDeleteOrphanTest()
        {
            AssetType assetType = new AssetType();
            Asset asset = new Asset();
            assetType.Assets.Add(asset);
            // The asset is never saved on its own; it reaches storage only through the asset
            // type's Assets collection.
            DbMgr.Save(assetType);
            // No Save or session restart follows the removal, so the null check below expects the
            // orphaned asset to be deleted at once.
            assetType.Assets.Remove(asset);
            Assert.IsNull(DbMgr.Get<Asset>(asset.Id));
        }
        #endregion
    }
}
