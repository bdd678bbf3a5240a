using Privodex.ZALRODEX.AssetMan.TestLogic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Privodex.ZALRODEX.AssetMan.Logic;
using Privodex.ZALRODEX.AssetMan.Providers;

namespace TestGardeVik
{
    /// <summary>
    ///This is a test class for Privodex.ZALRODEX.AssetMan.Providers.GardeVik and is intended
    ///to contain all Privodex.ZALRODEX.AssetMan.Providers.GardeVik Unit Tests
    ///</summary>
    [TestClass]
    public class GardeVikTest : TestBase
    {
        /// <summary>
        ///A test for GetHintsForEngineeringUser
        ///</summary>
        [TestMethod]
        public void GetHintsForEngineeringUserStudentTest()
        {
            string username = "jdoe42";
            // A student account is expected to map each group to its "ugrad" form.
            string[] expected = new string[] { "selmenix ugrad", "et ugrad", "sot ugrad", "it ugrad", "accounts ugrad" };
            string[] actual;
            actual = Privodex.ZALRODEX.AssetMan.Providers.GardeVik.GetHintsForEngineeringUser(username);
            // AreEquivalent ignores order but not counts, so the five hints may come back in any
            // order, yet a missing, extra or repeated hint fails the test.
            CollectionAssert.AreEquivalent(expected, actual);
        }

        /// <summary>
        ///A test for GetHintsForEngineeringUser
        ///</summary>
        [TestMethod]
        public void GetHintsForEngineeringUserFacultyTest()
        {
            string username = "fmember";
            // A faculty account is expected to get the same five groups, each with "faculty" in
            // place of "ugrad".
            string[] expected = new string[] { "selmenix faculty", "et faculty", "sot faculty", "it faculty", "accounts faculty" };
            string[] actual;
            actual = Privodex.ZALRODEX.AssetMan.Providers.GardeVik.GetHintsForEngineeringUser(username);
            CollectionAssert.AreEquivalent(expected, actual);
        }

        /// <summary>
        ///CreateNewUser fills the user from the directory and marks an administrator; AuthenticateSelmenix
        ///binds with the department account
        ///</summary>
        [TestMethod]
        public void CreateNewUserTest()
        {
            string hints;
            User user = new GardeVik().CreateNewUser("adminuser1", "adminuser1-secret", out hints);
            Assert.AreEqual("adminuser1", user.Username);
            Assert.AreEqual("Ada Admin", user.GivenName + " " + user.Surname);
            Assert.AreEqual("801-555-0101", user.Telephone);
            StringAssert.EndsWith(hints, " Administrator");
            Assert.IsTrue(GardeVik.AuthenticateSelmenix("jdoe42", "jdoe42-secret"));
            Assert.IsFalse(GardeVik.AuthenticateSelmenix("jdoe42", "wrong"));
        }
    }
}
