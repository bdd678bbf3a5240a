/*
 * Tests TransferPrivilege: Priority, Id and Privileges round-trip through their setters, adding it
 * to an AssetType's or Role's TransferPrivileges collection is expected to set the matching
 * back-reference, Equals on null is false, and both constructors run without throwing. The
 * persistence test builds a privilege linked to a new asset type and role, saves it, restarts the
 * session and compares the reloaded copy field by field.
 */
using System;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Privodex.ZALRODEX.AssetMan.Logic;
using MyNHibernateContrib;

namespace Privodex.ZALRODEX.AssetMan.TestLogic
{
    /// <summary>
    ///This is a test class for Privodex.ZALRODEX.AssetMan.Logic.TransferPrivilege and is intended
    ///to contain all Privodex.ZALRODEX.AssetMan.Logic.TransferPrivilege Unit Tests
    ///</summary>
    [TestClass()]
    public class TransferPrivilegeTest : TestBase
    {
        
        [TestMethod()]
        public void AssetTypeTest()
        {
            TransferPrivilege target = new TransferPrivilege();
            AssetType expected = new AssetType();
            // AssetType is never set directly, so the assertion passes only if adding to the
            // collection assigns this asset type as the privilege's owner.
            expected.TransferPrivileges.Add(target);
            Assert.AreEqual(expected, target.AssetType, "Privodex.ZALRODEX.AssetMan.Logic.TransferPrivilege.AssetType was not set correctly.");
        }

        [TestMethod()]
        public void EqualsTest()
        {
            TransferPrivilege target = new TransferPrivilege();
            // Equals must return false for null rather than throw.
            object obj = null;
            bool expected = false;
            bool actual = target.Equals(obj);
            Assert.AreEqual(expected, actual, "Privodex.ZALRODEX.AssetMan.Logic.TransferPrivilege.Equals did not return the expected value.");
        }

        [TestMethod()]
        public void IdTest()
        {
            TransferPrivilege target = new TransferPrivilege();
            int expected = 0;
            target.Id = expected;
            Assert.AreEqual(expected, target.Id, "Privodex.ZALRODEX.AssetMan.Logic.TransferPrivilege.Id was not set correctly.");
        }

        [TestMethod()]
        public void PriorityTest()
        {
            TransferPrivilege target = new TransferPrivilege();
            int expected = 0;
            target.Priority = expected;
            Assert.AreEqual(expected, target.Priority, "Privodex.ZALRODEX.AssetMan.Logic.TransferPrivilege.Priority was not set correctly.");
        }

        [TestMethod()]
        public void PrivilegesTest()
        {
            TransferPrivilege target = new TransferPrivilege();
            TransferPrivileges expected = TransferPrivileges.ApproveTransfer;
            target.Privileges = expected;
            Assert.AreEqual(expected, target.Privileges, "Privodex.ZALRODEX.AssetMan.Logic.TransferPrivilege.Privileges was not set correctly.");
        }

        [TestMethod()]
        public void RoleTest()
        {
            TransferPrivilege target = new TransferPrivilege();
            Role expected = new Role(); 
            // As with AssetType, Role is expected to be set as a side effect of the collection
            // Add.
            expected.TransferPrivileges.Add(target);
            Assert.AreEqual(expected, target.Role, "Privodex.ZALRODEX.AssetMan.Logic.TransferPrivilege.Role was not set correctly.");
        }

        /// <summary>
        ///A test for TransferPrivilege Constructor
        ///</summary>
        [TestMethod()]
        public void ConstructorTest()
        {
            // There is no assertion: the test passes as long as the parameterless constructor does
            // not throw.
            TransferPrivilege target = new TransferPrivilege();
        }

        /// <summary>
        ///A test for TransferPrivilege Constructor
        ///</summary>
        [TestMethod()]
        public void ConstructorTest1()
        {
            // The asset type and role are null on purpose; the test only requires the
            // three-argument constructor to accept them without throwing.
            AssetType assetType = null;
            Role role = null;
            TransferPrivileges privileges = TransferPrivileges.ApproveTransfer;
            TransferPrivilege target = new TransferPrivilege(assetType, role, privileges);
        }

        [TestMethod()]
        public void TransferPrivilegePersistenceTest() {
            TransferPrivilege assetPrivilege = new TransferPrivilege();
            assetPrivilege.Priority = 1;
            // Both owners are attached by adding the privilege to their collections. Only the
            // privilege is saved, yet the reloaded Role and AssetType are compared below, so the
            // save has to reach them.
            new AssetType().TransferPrivileges.Add(assetPrivilege);
            assetPrivilege.Privileges = TransferPrivileges.ApproveTransfer;
            new Role().TransferPrivileges.Add(assetPrivilege);
            // Role must already be set here, which relies on the Add above having filled it in.
            assetPrivilege.Role.Name = "Test";

            DbMgr.Save(assetPrivilege);

            DbMgr.RestartSession();

            TransferPrivilege assetPrivilege2 = DbMgr.Get<TransferPrivilege>(assetPrivilege.Id);

            // If the reloaded object is the same reference, equality would prove nothing about
            // storage, so the test stops as inconclusive.
            if (assetPrivilege == assetPrivilege2) Assert.Inconclusive("Unable to verify correct persistence because object references are the same.");


            Assert.AreEqual(assetPrivilege.Priority, assetPrivilege2.Priority);
            Assert.AreEqual(assetPrivilege.Privileges, assetPrivilege2.Privileges);
            Assert.AreEqual(assetPrivilege.Role, assetPrivilege2.Role);
            Assert.AreEqual(assetPrivilege.AssetType, assetPrivilege2.AssetType);
        }
    }
}
