/*
 * Unit tests for Role: the property tests round-trip single values and the Users collection on
 * unsaved objects, and one persistence test stores a role with users and a transfer privilege.
 * That test saves through DbMgr, restarts the session and reloads by Id, so the values it checks
 * come from storage and not from the session cache. Reloaded users and privileges are matched
 * against the originals through Equals, because they are new instances.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;

using System;
using System.Collections.Generic;
using System.Linq;
using Privodex.ZALRODEX.AssetMan.Logic;
using MyNHibernateContrib;

namespace Privodex.ZALRODEX.AssetMan.TestLogic
{
    [TestClass]
    public class RoleTest : TestBase
    {
        #region Test properties
        [TestMethod]
        public void PrivilegesTest()
        {
            Role role = new Role();
            // SystemPrivileges.All is used as the value, so the test checks that the combined
            // value survives the setter.
            SystemPrivileges newPrivs = SystemPrivileges.All;

            role.Privileges = newPrivs;

            Assert.AreEqual(newPrivs, role.Privileges, "AssetManLogic.Role.Privileges was not set correctly!");
        }
        [TestMethod]
        public void UsersTest()
        {
            Role role = new Role();
            User user = new User();

            // Checking the count before the add shows that a new role starts with an empty Users
            // collection that is already created, not null.
            Assert.AreEqual(0, role.Users.Count);
            role.Users.Add(user);
            Assert.AreEqual(1, role.Users.Count);
            Assert.IsTrue(role.Users.Contains(user));
        }
        [TestMethod]
        public void HintTest()
        {
            Role role = new Role();
            string hint = "ninja";

            role.Hint = hint;

            Assert.AreEqual(hint, role.Hint, "Privodex.ZALRODEX.AssetMan.Logic.Role.Hint was not set correctly!");
        }
        [TestMethod]
        public void DefaultTransferPrivilegeTest()
        {
            Role role = new Role();
            TransferPrivileges dtp = TransferPrivileges.RequestTransfer;

            role.DefaultPrivilege = dtp;

            Assert.AreEqual(dtp, role.DefaultPrivilege, "Privodex.ZALRODEX.AssetMan.Logic.Role.DefaultTransferPrivilege was not set correctly!");
        }
        [TestMethod]
        public void IdTest()
        {
            Role role = new Role();
            // Id is read twice from a new, unsaved role, so this only shows that the getter gives
            // the same value on repeated reads.
            int id = role.Id;

            Assert.AreEqual(id, role.Id, "Privodex.ZALRODEX.AssetMan.Logic.Role.Id was not set correctly.");
        }

        [TestMethod]
        public void NameTest()
        {
            Role role = new Role();
            string name = "adminny";

            role.Name = name;

            Assert.AreEqual(name, role.Name, "Privodex.ZALRODEX.AssetMan.Logic.Role.Name was not set correctly.");
        }

        [TestMethod]
        public void RolePersistanceTest()
        {
            Role role = new Role();
            role.Name = "name1";
            role.Hint = "hint1";
            role.Privileges = SystemPrivileges.All;
            role.DefaultPrivilege = TransferPrivileges.None;
            role.DefaultPriority = 10;

            TransferPrivilege tp = new TransferPrivilege();
            role.TransferPrivileges.Add(tp);

            // The asset type is linked only through the shared privilege and is not saved on its
            // own, so it can reach storage only if saving the role carries through that privilege.
            AssetType at = new AssetType("some at");
            at.TransferPrivileges.Add(tp);

            User user1 = new User();
            user1.Username = "testuser1";
            // Users are added only on the role side, so the stored link must come from the role's
            // collection.
            role.Users.Add(user1);

            User user2 = new User();
            user2.Username = "testuser2";
            role.Users.Add(user2);
            
            DbMgr.Save(role);
            DbMgr.RestartSession();

            // fromDB is loaded in the new session, so it should be a different instance holding
            // the stored values.
            Role fromDB = DbMgr.Get<Role>(role.Id);
            if (role == fromDB)
                Assert.Inconclusive("Unable to verify correct persistence because object references are the same.");

            Assert.AreEqual(role.Name, fromDB.Name, "Name was not persisted correctly.");
            Assert.AreEqual(role.Hint, fromDB.Hint, "Hint was not persisted correctly.");
            Assert.AreEqual(role.Privileges, fromDB.Privileges, "Privileges was not persisted correctly.");
            Assert.AreEqual(role.DefaultPrivilege, fromDB.DefaultPrivilege, "DefaultPrivilege was not persisted correctly.");
            Assert.AreEqual(role.DefaultPriority, fromDB.DefaultPriority, "DefaultPriority was not persisted correctly.");

            Assert.AreEqual(role.Users.Count, fromDB.Users.Count, "Users Count was not persisted correctly.");
            Assert.AreEqual(role.TransferPrivileges.Count, fromDB.TransferPrivileges.Count, "TransferPrivileges were not persisted correctly.");
            
            // Each reloaded privilege is checked against the single original tp, which holds only
            // because the role was saved with exactly one privilege.
            foreach (TransferPrivilege _tp in fromDB.TransferPrivileges)
                Assert.AreEqual(tp, _tp);
            
            ICollection<User> users = fromDB.Users;
            Assert.AreEqual(2, users.Count);
            // Contains works on the reloaded collection with the original unsaved-session
            // instances, so the test expects User equality to match users by stored data rather
            // than by reference.
            Assert.IsTrue(users.Contains(user1));
            Assert.IsTrue(users.Contains(user2));
            
        }

        #endregion
    }
}
