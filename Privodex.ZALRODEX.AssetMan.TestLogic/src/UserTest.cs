/*
 * Tests for the User domain class. They cover keeping the User–Role link in step from either side,
 * and merging system privilege flags over all of a user's roles. They also cover resolving
 * transfer privileges and priorities from per-type entries and role defaults, and taking, handing
 * over and querying possession of assets over a time window. Each test builds its own object
 * graph. The tests that touch the database go through DbMgr from TestBase, and UserPersistanceTest
 * restarts the session so that values are reloaded rather than read back from memory. The last
 * test sends mail and polls the configured pickup folder until the message file appears.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Configuration;
using System.Net.Mail;
using System.Threading;
using NHibernate;
using Privodex.ZALRODEX.AssetMan.Logic;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using MyNHibernateContrib;
using System.Diagnostics;

namespace Privodex.ZALRODEX.AssetMan.TestLogic
{
    /// <summary>
    ///This is a test class for UserTest and is intended
    ///to contain all UserTest Unit Tests
    ///</summary>
	[TestClass]
	public class UserTest : TestBase
	{
		#region Constructors

		/// <summary>
		/// Only the user side is changed, but both collections are asserted, so User.Roles.Add is
		/// expected to also put the user into Role.Users.
		/// </summary>
		[TestMethod]
		public void AddRoleAddsUserTest()
		{
            // Setup
            Role newRole = new Role();
            User newUser = new User();

            // Exercise
            newUser.Roles.Add(newRole);

            // Assert
            Assert.IsTrue(newUser.Roles.Contains(newRole));
            Assert.IsTrue(newRole.Users.Contains(newUser));
		}

        /// <summary>
        /// Mirror of the test above: adding through Role.Users must also show up in User.Roles.
        /// </summary>
        [TestMethod]
        public void AddUserAddsRoleTest()
        {
            // Setup
            Role newRole = new Role();
            User newUser = new User();

            // Exercise
            newRole.Users.Add(newUser);

            // Assert
            Assert.IsTrue(newRole.Users.Contains(newUser));
            Assert.IsTrue(newUser.Roles.Contains(newRole));
        }

        /// <summary>
        /// Every argument except the asset is valid, so the expected ArgumentNullException can only
        /// come from the null asset.
        /// </summary>
        [ExpectedException(typeof(System.ArgumentNullException))]
        [TestMethod]
        public void TakePossessionNullAssetTest()
        {
            // Setup
            User user1 = new User();

            // Exercise
            user1.TakePossession(null, DateTime.Now, new Location(), Uses.Private, DateTime.Now.Add(TimeSpan.FromDays(1)));
        }

        /// <summary>
        /// The user has no roles at all, so nothing grants a transfer privilege on the type, and
        /// TakePossession is expected to refuse with PolicyViolationException.
        /// </summary>
        [ExpectedException(typeof(PolicyViolationException))]
        [TestMethod]
        public void TakePossessionInsufficientPrivilegesTest()
        {
            // Setup
            User user1 = new User();
            Asset asset = new Asset();
            AssetType at = new AssetType() 
            {
            };
            // The type gets no TransferPrivilege entries, so there is nothing type-specific that
            // could grant access either.
            at.Assets.Add(asset);
            DateTime transferDate = DateTime.Now.AddDays(7);
            Privodex.ZALRODEX.AssetMan.Logic.Location location = new Privodex.ZALRODEX.AssetMan.Logic.Location();
            Uses use = Uses.Private;

            // Exercise
            Transfer t = user1.TakePossession(asset, transferDate, location, use, null);
        }

        [TestMethod]
        [ExpectedException(typeof(ApplicationException))]
        public void TakePossessionWithRevertOfFirstTransfer()
        {
            // The asset has no prior transfer here. Passing a revert date on this first transfer
            // is expected to throw ApplicationException, even though the role grants RequestTransfer by
            // default.
            User user1 = new User();
            Role role = new Role()
            {
                DefaultPrivilege = TransferPrivileges.RequestTransfer,
                DefaultPriority = 10,
            };
            role.Users.Add(user1);
            Asset asset = new Asset();
            AssetType at = new AssetType()
            {
            };
            at.Assets.Add(asset);
            DateTime transferDate = DateTime.Now.AddDays(7);
            Privodex.ZALRODEX.AssetMan.Logic.Location location = new Privodex.ZALRODEX.AssetMan.Logic.Location();
            Uses use = Uses.Private;
            // The revert date is one week after the transfer date: with transferDate at now+7
            // days, revertDate is now+14 days.
            DateTime? revertDate =  transferDate.AddDays(7);

            // Exercise
            Transfer t = user1.TakePossession(asset, transferDate, location, use, revertDate);
        }

        /// <summary>
        /// Nothing is asserted, so this passes as long as neither TakePossession call throws. The
        /// first call takes the asset at now+7 days with no revert date and is saved. The second
        /// takes the same asset a day later with a revert date at now+9 days.
        /// </summary>
        [TestMethod]
        public void TakePossessionTest()
        {
            // Setup
            Role r1 = new Role("some role")
            {
                DefaultPrivilege = TransferPrivileges.RequestTransfer,
            };
            AssetType at = new AssetType();
            Asset asset = new Asset();
            at.Assets.Add(asset);
            // The entry ties the type and the role to RequestTransfer, and the role's default
            // grants the same flag, so either source allows the request.
            TransferPrivilege tp = new TransferPrivilege(at, r1, TransferPrivileges.RequestTransfer);
            User user = new User("some name");
            r1.Users.Add(user);
            DateTime transferDate = DateTime.Now.AddDays(7);
            Privodex.ZALRODEX.AssetMan.Logic.Location location = new Privodex.ZALRODEX.AssetMan.Logic.Location();
            Uses use = Uses.None;
            DateTime? revertDate = transferDate.AddDays(7);

            // Exercise
            Transfer t = user.TakePossession(asset, transferDate, location, use, null);

            // Test
            DbMgr.Save(t);

            // Setup 2
            t = user.TakePossession(asset, transferDate.AddDays(1), new Privodex.ZALRODEX.AssetMan.Logic.Location(), Uses.Private, transferDate.AddDays(2));
        }

        /// <summary>
        ///A test for User
        ///</summary>
        [TestMethod()]
        public void UserPersistanceTest()
        {
            // Set up
            User user = new User();
            // Every field gets a non-default value, so each AreEqual below can tell a value that
            // was not stored apart from an empty column.
            user.Username = "SuperCow24";
            user.StudentId = 567843256;
            user.GivenName = "Birtha";
            user.Surname = "McCloud";
            user.Email = "you@cows.example";
            user.Telephone = "(877)555-0125";
            user.UseShortMessage = true;
            Role role1 = new Role();
            role1.Name = "some role1";
            Role role2 = new Role();
            role2.Name = "some role2";
            user.Roles.Add(role1);
            user.Roles.Add(role2);
            
            // Exercise
            DbMgr.Save(user);
            // Restarting the session makes the Get calls below load fresh instances from the
            // database; the Inconclusive check catches the case where the same reference still
            // comes back.
            DbMgr.RestartSession();

            // Get the data from the database so that we don't just get references to our existing objects
            User retreivedUser = DbMgr.Get<User>(user.Id);
            Role retreivedRole1 = DbMgr.Get<Role>(role1.Id);
            Role retreivedRole2 = DbMgr.Get<Role>(role2.Id);

            // Verify
            if (user == retreivedUser)
                Assert.Inconclusive("Unable to verify correct persistence because object references are the same.");

            // These checks pass the original role1 and role2 objects into the reloaded collection,
            // so they pass only if Role equality matches a loaded instance to the saved one rather
            // than comparing references.
            Assert.IsTrue(retreivedUser.Roles.Contains(role1));
            Assert.IsTrue(retreivedUser.Roles.Contains(role2));
            // The reverse side is checked with the reloaded objects, showing the many-to-many link
            // was stored from both ends.
            Assert.IsTrue(retreivedRole1.Users.Contains(retreivedUser));
            Assert.IsTrue(retreivedRole2.Users.Contains(retreivedUser));
            Assert.AreEqual(user.Username, retreivedUser.Username);
            Assert.AreEqual(user.StudentId, retreivedUser.StudentId);
            Assert.AreEqual(user.GivenName, retreivedUser.GivenName);
            Assert.AreEqual(user.Surname, retreivedUser.Surname);
            Assert.AreEqual(user.Email, retreivedUser.Email);
            Assert.AreEqual(user.Telephone, retreivedUser.Telephone);
            Assert.AreEqual(user.UseShortMessage, retreivedUser.UseShortMessage);
        }

        #endregion // Constructors

        #region Hardware

        /// <summary>
        /// One role holding one flag: the flag it has must be reported and a flag it lacks must
        /// not.
        /// </summary>
        [TestMethod]
        public void HasSystemPrivilegeOneRoleTest()
        {
            // Setup
            User user = new User();
            Role role = new Role();
            role.Privileges = SystemPrivileges.ControlAssets;
            user.Roles.Add(role);

            // Assert
            Assert.IsTrue(user.HasSystemPrivilege(SystemPrivileges.ControlAssets));
            Assert.IsFalse(user.HasSystemPrivilege(SystemPrivileges.ProxyTransfer));
        }

        /// <summary>
        /// Each role holds a different flag, so a true for both shows that every role of the user
        /// is consulted, not just the first.
        /// </summary>
        [TestMethod]
        public void HasSystemPrivilegeMultipleRolesTest()
        {
            // Setup
            User user = new User();
            Role role = new Role();
            role.Privileges = SystemPrivileges.ControlAssets;
            user.Roles.Add(role);
            Role role2 = new Role();
            role2.Privileges = SystemPrivileges.ProxyTransfer;
            user.Roles.Add(role2);

            // Assert
            Assert.IsTrue(user.HasSystemPrivilege(SystemPrivileges.ControlAssets));
            Assert.IsTrue(user.HasSystemPrivilege(SystemPrivileges.ProxyTransfer));
            Assert.IsFalse(user.HasSystemPrivilege(SystemPrivileges.AdministerAccounts));
        }

        /// <summary>
        /// The mask ControlAssets | ProxyTransfer is accepted even though no single role holds both
        /// bits, so the check works on the union of the roles' flags.
        /// </summary>
        [TestMethod]
        public void HasSystemPrivilegeCompositeRolesTest()
        {
            // Setup
            User user = new User();
            Role role = new Role();
            role.Privileges = SystemPrivileges.ControlAssets;
            user.Roles.Add(role);
            Role role2 = new Role();
            role2.Privileges = SystemPrivileges.ProxyTransfer;
            user.Roles.Add(role2);

            // Assert
            Assert.IsTrue(user.HasSystemPrivilege(SystemPrivileges.ControlAssets | SystemPrivileges.ProxyTransfer));
            Assert.IsFalse(user.HasSystemPrivilege(SystemPrivileges.AdministerAccounts));
        }

        /// <summary>
        /// A user with no roles has no default and no per-type entry, so the result is false.
        /// </summary>
        [TestMethod]
        public void HasTransferPrivilegeFalseTest()
        {
            // Setup
            User user = new User();
            AssetType type = new AssetType();

            // Assert
            Assert.IsFalse(user.HasTransferPrivilege(TransferPrivileges.RequestTransfer, type));
        }

        /// <summary>
        /// The role has no TransferPrivilege entry for the type, so the true result comes from the
        /// fallback to DefaultPrivilege.
        /// </summary>
        [TestMethod]
        public void HasTransferPrivilegeByDefaultTest()
        {
            // Setup
            User user = new User();
            Role role = new Role();
            role.DefaultPrivilege = TransferPrivileges.RequestTransfer;
            user.Roles.Add(role);
            AssetType type = new AssetType();

            // Assert
            Assert.IsTrue(user.HasTransferPrivilege(TransferPrivileges.RequestTransfer, type));
        }

        /// <summary>
        /// DefaultPrivilege is left unset here, so a true result can only come from the entry that
        /// is linked to both the role and the type.
        /// </summary>
        [TestMethod]
        public void HasTransferPrivilegeThroughRoleTest()
        {
            // Setup
            User user1 = new User();
            AssetType at = new AssetType();
            Role roleOne = new Role();
            TransferPrivilege tp = new TransferPrivilege();
            roleOne.TransferPrivileges.Add(tp);
            at.TransferPrivileges.Add(tp);
            // The flags are set after the entry is added to both collections, so the lookup must
            // read them at call time.
            tp.Privileges = TransferPrivileges.RequestTransfer;
            user1.Roles.Add(roleOne);

            // Exercise / Assert
            Assert.IsTrue(user1.HasTransferPrivilege(TransferPrivileges.RequestTransfer, at));
        }

        /// <summary>
        /// The role's DefaultPrivilege grants RequestTransfer, but the role also has an explicit
        /// TransferPrivilege for this asset type that grants only VerifyTransfer. The expected false
        /// means the explicit entry wins over the default for that type.
        /// </summary>
        [TestMethod]
        public void HasTransferPrivilegeDeniedDefaultThroughRoleTest()
        {
            // Setup
            User user1 = new User();
            AssetType at = new AssetType();
            Role roleOne = new Role() 
            {
                DefaultPrivilege = TransferPrivileges.RequestTransfer,
            };
            TransferPrivilege tp = new TransferPrivilege();
            roleOne.TransferPrivileges.Add(tp);
            at.TransferPrivileges.Add(tp);
            tp.Privileges = TransferPrivileges.VerifyTransfer;
            // Debug.Assert runs only in Debug builds; it makes sure the entry's flags and the
            // default share no bit, so a true result could only have come from the default.
            Debug.Assert((roleOne.DefaultPrivilege & tp.Privileges) == TransferPrivileges.None, "These privileges must not overlap for a good test.");
            user1.Roles.Add(roleOne);

            // Exercise / Assert
            Assert.IsFalse(user1.HasTransferPrivilege(TransferPrivileges.RequestTransfer, at));
        }

        /// <summary>
        /// The SystemPrivileges property is expected to be the bitwise OR of every role's flags,
        /// here ProxyTransfer | ControlAssets.
        /// </summary>
        [TestMethod]
        public void SystemPrivilegesTest()
        {
            // Setup
            User user = new User();
            Role role1 = new Role()
            {
                Privileges = SystemPrivileges.ProxyTransfer,
            };
            user.Roles.Add(role1);
            Role role2 = new Role()
            {
                Privileges = SystemPrivileges.ControlAssets
            };
            user.Roles.Add(role2);

            // Exercise / Assert
            Assert.AreEqual(SystemPrivileges.ControlAssets | SystemPrivileges.ProxyTransfer, user.SystemPrivileges);
        }

        [TestMethod()]
        public void GetTransferPrivilegeForHighestPriorityTest()
        {
            // Setup
            User user = new User();
            AssetType at = new AssetType();
            // tp is the flag value; tp1 and tp2 are the entries. The same flag is used for both
            // entries and for the lookup, so only the priorities differ.
            TransferPrivileges tp = TransferPrivileges.RequestTransfer;
            Role role = new Role()
                {   
                    DefaultPriority = 10, 
                    DefaultPrivilege = TransferPrivileges.RequestTransfer,
                };
            TransferPrivilege tp1 = new TransferPrivilege();
            at.TransferPrivileges.Add(tp1);
            tp1.Priority = 12;
            tp1.Privileges = tp;
            role.TransferPrivileges.Add(tp1);
            user.Roles.Add(role);
            // role1 sets no DefaultPriority or DefaultPrivilege, so its only candidate is tp2 at
            // 15.
            Role role1 = new Role();
            TransferPrivilege tp2 = new TransferPrivilege();
            at.TransferPrivileges.Add(tp2);
            tp2.Priority = 15;
            tp2.Privileges = tp;
            role1.TransferPrivileges.Add(tp2);
            user.Roles.Add(role1);
            // Three candidate priorities exist for RequestTransfer on this type: the role default 10, tp1
            // at 12 and tp2 at 15. The expected 15 means the highest value across all of the
            // user's roles is returned, not the first match and not the default.
            var expectedPriority = tp2.Priority;

            // Exercise
            var actualPriority = user.GetTransferPriorityFor(at, tp);

            // Verify
            Assert.AreEqual<int>(expectedPriority, actualPriority, "User.GetTransferPrivilegeFor did not find the highest priority privilege.");
        }
        #endregion // hardware

        /// <summary>
        ///A test for GetPossessionOptions
        ///</summary>
        [TestMethod()]
        public void GetPossessionOptions2Test()
        {
            // Set Up
            var user = new User();
            user.Username = "dumbUser";
            var role = new Role("highRole");
            role.DefaultPrivilege = TransferPrivileges.All;
            role.DefaultPriority = 20;
            user.Roles.Add(role);
            DbMgr.Save(user);
            var location = new Privodex.ZALRODEX.AssetMan.Logic.Location();
            var at = new AssetType();
            DbMgr.Save(at);
            var asset1 = new Asset();
            at.Assets.Add(asset1);
            var asset2 = new Asset();
            at.Assets.Add(asset2);
            // asset1 is handed to this same user at the location, and the transfer is saved with
            // Use set to None.
            var transfer = asset1.Transfer(user, location);
            transfer.Use = Uses.None;
            DbMgr.Save(transfer);

            // Exercise
            ICollection<Asset> now;
            ICollection<Asset> later;
            // The call fills both out collections for the window from now+1 day to now+2 days.
            user.GetPossessionOptions(at, DateTime.Now.AddDays(1), DateTime.Now.AddDays(2), out now, out later);

            // Verify
            Assert.AreEqual(2, now.Count);
            // Expected result is 2 available now and 0 later: asset1, which this user already
            // holds, still counts as available, and asset2 was never transferred.
            Assert.AreEqual(0, later.Count);
        }

        /// <summary>
        ///A test for GetPossessionOptions
        ///</summary>
        [TestMethod()]
        public void GetPossessionOptionsTest()
        {
            // Set Up
            var type = new AssetType();
            // The type is saved before its four assets are attached.
            DbMgr.Save(type);
            Asset asset1 = new Asset();
            type.Assets.Add(asset1);
            Asset asset2 = new Asset();
            type.Assets.Add(asset2);
            Asset asset3 = new Asset();
            type.Assets.Add(asset3);
            Asset asset4 = new Asset();
            type.Assets.Add(asset4);
            // Priorities 20, 15 and 10 put medUser between the other two users, so the outcome
            // depends on how it compares with each of them.
            Role highRole = new Role("highRole") { DefaultPrivilege = TransferPrivileges.RequestTransfer, DefaultPriority = 20 };
            Role medRole = new Role("medRole") { DefaultPrivilege = TransferPrivileges.RequestTransfer, DefaultPriority = 15 };
            Role lowRole = new Role("lowRole") { DefaultPrivilege = TransferPrivileges.RequestTransfer, DefaultPriority = 10 };
            User highUser = new User("highUser");
            highUser.Roles.Add(highRole);
            User lowUser = new User("lowUser");
            lowUser.Roles.Add(lowRole);
            User medUser = new User("medUser");
            medUser.Roles.Add(medRole);

            // Exercise
            Transfer t = highUser.TakePossession(asset2, DateTime.Now.AddDays(1), new Privodex.ZALRODEX.AssetMan.Logic.Location(), Uses.Private, null);
            // highUser takes asset2 and lowUser takes asset3, both from now+1 day; asset1 and
            // asset4 stay untouched.
            Transfer t2 = lowUser.TakePossession(asset3, DateTime.Now.AddDays(1), new Privodex.ZALRODEX.AssetMan.Logic.Location(), Uses.Private, null);
            // The window from now+1 hour to now+3 days overlaps the two takeovers that start at
            // now+1 day.
            DateTime possessionTime = DateTime.Now.AddHours(1);
            // Because medUser might have to inherit the rights of highUser after losing access to asset2
            DateTime revertTime = DateTime.Now.AddDays(3);
            ICollection<Asset> nowAvailable;
            ICollection<Asset> later;
            medUser.GetPossessionOptions(type, possessionTime, revertTime, out nowAvailable, out later);

            // Verify
            Assert.AreEqual<int>(2, nowAvailable.Count);
            // Traced result: asset1 and asset4 are free now, and asset3, held by the
            // lower-priority lowUser, is listed as later. asset2, held by the higher-priority
            // highUser, is expected in neither collection.
            Assert.AreEqual<int>(1, later.Count);
            Assert.IsTrue(nowAvailable.Contains(asset1));
            Assert.IsTrue(nowAvailable.Contains(asset4));
            Assert.IsTrue(later.Contains(asset3));
            // A window that closes before asset2 and asset3 change hands leaves all four free.
            medUser.GetPossessionOptions(type, possessionTime, possessionTime.AddHours(1), out nowAvailable, out later);
            // The window ends at now+2 hours.
            Assert.AreEqual<int>(4, nowAvailable.Count);
        }

        /// <summary>
        /// Taking a count of an asset type with a return date, and a count too large; handing an
        /// asset to another user with and without ProxyTransfer.
        /// </summary>
        [TestMethod]
        public void TakeAndTransferPossessionTest()
        {
            // Two assets of one type, both first placed with keeper on the shelf; user gets
            // request rights through a role, and keeper has none.
            AssetType type = new AssetType();
            Asset a1 = new Asset(), a2 = new Asset();
            type.Assets.Add(a1);
            type.Assets.Add(a2);
            User keeper = new User("keeper"), user = new User("taker");
            // The role is linked only through Role.Users.Add, so user holds it only because that
            // side of the association also updates User.Roles.
            new Role { DefaultPrivilege = TransferPrivileges.RequestTransfer }.Users.Add(user);
            Location shelf = new Location("shelf");
            // Both transfers are dated a day in the past, so keeper is the current holder of each
            // asset when the test runs.
            a1.Transfer(keeper, shelf).When = DateTime.Now.AddDays(-1);
            a2.Transfer(keeper, shelf).When = DateTime.Now.AddDays(-1);
            DbMgr.Save(type);
            DateTime start = DateTime.Now.AddDays(1), back = start.AddDays(1);

            // The count overload takes one asset of the type from start. Because a return date is
            // given, the test expects a following transfer back to the previous holder and
            // location at that date.
            IList<Transfer> taken = user.TakePossession(type, 1, start, new Location("lab"), Uses.Private, back);
            Assert.AreEqual(1, taken.Count);
            Assert.AreSame(user, taken[0].ResponsibleUser);
            Transfer checkin = taken[0].GetNextTransfer();
            Assert.AreSame(keeper, checkin.ResponsibleUser);
            Assert.AreSame(shelf, checkin.Where);
            Assert.AreEqual(back, checkin.When);
            // Three are asked for, but the type has only two assets, so
            // ArgumentOutOfRangeException is expected before any policy check matters.
            Assert.ThrowsException<ArgumentOutOfRangeException>(() => user.TakePossession(type, 3, start, shelf, Uses.Private, null));

            // keeper has no roles, so handing a2 to another user is refused with
            // PolicyViolationException. After a role with ProxyTransfer is added, the same call
            // succeeds and the recipient becomes the responsible user.
            Assert.ThrowsException<PolicyViolationException>(() => keeper.TransferPossession(user, a2, start, shelf, Uses.Public, null));
            keeper.Roles.Add(new Role { Privileges = SystemPrivileges.ProxyTransfer });
            Assert.AreSame(user, keeper.TransferPossession(user, a2, start, shelf, Uses.Public, null).ResponsibleUser);
        }

        /// <summary>SendEmail writes the message into the pickup folder that App.config sets.</summary>
        [TestMethod]
        public void SendEmailTest()
        {
            // The pickup directory is read from the smtp mailSettings section of the config, the
            // same place SendEmail is expected to write to.
            string folder = ((SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp"))
                .SpecifiedPickupDirectory.PickupDirectoryLocation;
            // CreateDirectory does nothing if the folder exists; creating it here keeps
            // Directory.GetFiles in the poll below from failing on a missing folder.
            Directory.CreateDirectory(folder);
            // A new GUID as the subject tells this message apart from files left in the folder by
            // earlier runs.
            string subject = Guid.NewGuid().ToString();
            new User().SendEmail(new MailMessage("assetman@campus.example", "jdoe42@campus.example", subject, "Hello"));
            Func<bool> delivered = () => Directory.GetFiles(folder).Any(f => File.ReadAllText(f).Contains(subject));
            // Polls up to 50 times with 100 ms sleeps, about 5 seconds in all, stopping early once
            // a file with the subject shows up. The assert after the loop checks once more, so a
            // file written during the last sleep still counts.
            for (int i = 0; i < 50 && !delivered(); i++)
                Thread.Sleep(100);
            Assert.IsTrue(delivered());
        }
	}
}
