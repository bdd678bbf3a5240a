/*
 * Unit tests for Vendor: property and ToString tests on unsaved objects, plus one test that saves
 * a vendor with two asset types through DbMgr. After the session restart, the vendor and both
 * asset types are reloaded by their own Ids.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;

using Privodex.ZALRODEX.AssetMan.Logic;
using MyNHibernateContrib;

namespace Privodex.ZALRODEX.AssetMan.TestLogic
{
    [TestClass]
    public class VendorTest : TestBase
    {
        #region Test properties
        [TestMethod]
        public void NameTest()
        {
            Vendor v = new Vendor();
            string name = "test";

            v.Name = name;

            Assert.AreEqual(name, v.Name, "AssetManLogic.Vendor.Name was not set correctly.");
        }
        [TestMethod]
        public void VendorIdInitializationTest()
        {
            Vendor v = new Vendor();
            // A vendor that has never been saved is expected to report Id 0.
            int id = 0;

            Assert.AreEqual(id, v.Id, "Vendor.Id was not initialized to 0 correctly.");
        }
        #endregion

        [TestMethod]
        public void VendorPersistenceTest()
        {
            Vendor v = new Vendor();
            v.Name = "testy";
            AssetType at1 = new AssetType();
            AssetType at2 = new AssetType();
            v.AssetTypes.Add(at1);
            v.AssetTypes.Add(at2);
            // Only the vendor is saved; the two asset types must be stored through its AssetTypes
            // collection for the Gets below to find them.
            DbMgr.Save(v);
            DbMgr.RestartSession();
            Vendor fv = DbMgr.Get<Vendor>(v.Id);
            AssetType fat1 = DbMgr.Get<AssetType>(at1.Id);
            AssetType fat2 = DbMgr.Get<AssetType>(at2.Id);
            Assert.AreEqual(v.Name, fv.Name);
            // The asset types come from a new session, so AreEqual passes only if AssetType
            // equality compares stored identity and not the reference.
            Assert.AreEqual(at1, fat1);
            Assert.AreEqual(at2, fat2);

        }

        [TestMethod]
        public void ToStringTest()
        {
            Vendor v = new Vendor();
            v.Name = "some name";
            // The test expects ToString to return exactly the Name value, with no extra text.
            Assert.AreEqual(v.Name, v.ToString(), "Vendor.ToString() should return the name of the vendor.");
        }
    }
}
