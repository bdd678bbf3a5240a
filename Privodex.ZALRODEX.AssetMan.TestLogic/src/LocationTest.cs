/*
 * Checks that a new Location keeps the Name and Description assigned to it and starts with an Id
 * of 0. It then saves one through DbMgr and reads it back in a fresh session to confirm that its
 * Name was stored.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Privodex.ZALRODEX.AssetMan.Logic;
using MyNHibernateContrib;

namespace Privodex.ZALRODEX.AssetMan.TestLogic
{
    /// <summary>
    /// Produces unit tests for Locations and their internal strings.
    /// </summary>
    [TestClass()]
    public class LocationTest : TestBase {
        /// <summary>
        /// Tests Description property.
        /// </summary>
        [TestMethod()]
        public void DescriptionTest() {
            Location target = new Location();
            string expected = "description";
            target.Description = expected;
            Assert.AreEqual(expected, target.Description, "Location.Description was not set correctly.");
        }      

        /// <summary>
        /// Tests Name property.
        /// </summary>
        [TestMethod()]
        public void NameTest() {
            Location target = new Location();
            string expected = "name";
            target.Name = expected;
            Assert.AreEqual(expected, target.Name, "Location.Name was not set correctly.");
        }

        /// <summary>
        /// Verifies that LocationId is set to 0 on new Location.
        /// </summary>
        [TestMethod()]
        public void LocationIdInitializationTest() {
            Location target = new Location();
            int expected = 0;
            Assert.AreEqual(expected, target.Id, "Location.Id was not initialized to 0 correctly.");
        }

        [TestMethod()]
        public void LocationPersistenceTest() {
            Location l1 = new Location();
            l1.Name = "test";
            l1.Description = "test";

            // l1.Id is read only after Save, and it is the key passed to Get below.
            DbMgr.Save(l1);

            // The session is restarted before Get so that l2 is read back rather than being the
            // same object as l1. The other persistence tests treat a shared reference as
            // inconclusive.
            DbMgr.RestartSession();

            Location l2 = DbMgr.Get<Location>(l1.Id);

            Assert.AreEqual(l1.Name, l2.Name);
        }
    }
}
