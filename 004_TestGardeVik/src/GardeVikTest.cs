using Privodex.ZALRODEX.AssetMan.TestLogic;
using Microsoft.VisualStudio.TestTools.UnitTesting;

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
    }
}
