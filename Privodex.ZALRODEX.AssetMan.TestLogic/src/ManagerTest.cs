/*
 * Tests the look-up, search and sign-in methods reached through `db` against a database session
 * managed by `DbMgr`. Most tests build a small graph of vendors, asset types, assets, locations,
 * users, roles and transfers. They save it through `DbMgr`, then check what the queries return.
 * Order matters: objects are saved and then flushed or committed before a query runs, and a later
 * change such as setting `VerifiedBy` is flushed again before re-querying. Some tests instead
 * start from the seed data written by `Manager.AddTestData`.
 */
namespace Privodex.ZALRODEX.AssetMan.TestLogic
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Privodex.ZALRODEX.AssetMan.Logic;
    using Microsoft.VisualStudio.TestTools.UnitTesting;
    using MyNHibernateContrib;

    /// <summary>
    ///This is a test class for ManagerTest and is intended
    ///to contain all ManagerTest Unit Tests
    ///</summary>
    [TestClass]
    public class ManagerTest : TestBase
    {
        /// <summary>
        ///A test for FindUserByUsername
        ///</summary>
        [TestMethod]
        public void FindUserByUsernameTest()
        {
            User expUser = new User();
            expUser.Username = "some username";

            // The user is saved through the session before the look-up so the query can find it;
            // the assertion compares the saved object with the returned one.
            DbMgr.Session.Save(expUser);
            Assert.AreEqual(expUser, db.FindUserByUsername(expUser.Username),
                "Unable to find user by username.");
        }

        /// <summary>
        ///A test for FindUserByUsername
        ///</summary>
        [TestMethod]
        [ExpectedException(typeof(ArgumentNullException))]
        public void FindUserByUsernameNullTest()
        {
            // No assertion is needed: the test passes only if a null username throws
            // ArgumentNullException, so null is not treated as an ordinary miss.
            db.FindUserByUsername(null);
        }

        /// <summary>
        ///A test for FindUserByUsername
        ///</summary>
        [TestMethod]
        public void FindUserByUsernameNotFoundTest()
        {
            // A username that matches nothing must give null, not an exception or an empty
            // placeholder user.
            Assert.IsNull(db.FindUserByUsername("some non-existing username"),
                "A no-match condition failed to return null.");
        }

        /// <summary>
        ///A test for FindAssetByLocation
        ///</summary>
        [TestMethod]
        public void FindAssetByLocationTest()
        {
            AssetType type = new AssetType();
            Asset a1, a2, a3;
            // Each asset is saved as it is created, before it joins the type and gets a transfer.
            DbMgr.Save(a1 = new Asset());
            DbMgr.Save(a2 = new Asset());
            DbMgr.Save(a3 = new Asset());
            type.Assets.Add(a1);
            type.Assets.Add(a2);
            type.Assets.Add(a3);

            Location l1 = new Location();
            Location l2 = new Location();

            User user = new User("some user");
            a1.Transfer(user, l1).When = DateTime.Now.AddMinutes(-1);
            a2.Transfer(user, l2).When = DateTime.Now.AddMinutes(-1);
            a3.Transfer(user, l1).When = DateTime.Now.AddMinutes(-1);

            ICollection<Asset> assets = db.FindAssetByLocation(l1, 
            DateTime.Now);

            // The count of 2 together with the two Contains checks rules out both a2 and a
            // duplicate entry.
            Assert.AreEqual(2, assets.Count);
            Assert.IsTrue(assets.Contains(a1));
            Assert.IsTrue(assets.Contains(a3));
        }

        /// <summary>
        ///A test for GetActiveTransferForAsset
        ///</summary>
        [TestMethod]
        public void GetActiveTransferForAssetTest()
        {
            AssetType type = new AssetType("some type");
            Asset asset = new Asset();
            type.Assets.Add(asset);

            Location orgin = new Location("origin");
            Location dest = new Location("destination");

            User user = new User("some user");
            User someone = new User("someone else");

            // The user who makes the transfers holds only ScheduleTransfer, while `someone` holds
            // VerifyTransfer and is later set as the verifier.
            Role r = new Role("some role");
            r.DefaultPrivilege = TransferPrivileges.ScheduleTransfer;
            r.Users.Add(user);

            Role verifier = new Role("some other role");
            verifier.DefaultPrivilege = TransferPrivileges.VerifyTransfer;
            verifier.Users.Add(someone);

            // Three transfers are dated January 1, February 1 and March 1, 2005, going origin,
            // destination, origin.
            Transfer transfer1 = asset.Transfer(user, orgin);
            // These dates are month first whatever the current culture: "2/1/2005" is February 1.
            transfer1.When = DateTime.Parse("1/1/2005", CultureInfo.InvariantCulture);

            Transfer transfer2 = asset.Transfer(user, dest);
            transfer2.When = DateTime.Parse("2/1/2005", CultureInfo.InvariantCulture);
            // The later assertions only make sense if transfer2 starts unverified, so the test
            // reports Inconclusive instead of failing when it does not.
            if (!transfer2.IsVerificationRequired)
                Assert.Inconclusive("This test requires that the second " +
                "transfer need verification.");

            Transfer transfer3 = asset.Transfer(user, orgin);
            transfer3.When = DateTime.Parse("3/1/2005", CultureInfo.InvariantCulture);

            // Only the asset is saved explicitly, and the commit comes before the first query.
            DbMgr.Save(asset);
            DbMgr.Commit();

            // January 2 falls after transfer1 and before transfer2, so transfer1 is the active
            // transfer.
            Transfer trans = db.GetActiveTransferForAsset(asset, 
                DateTime.Parse("1/2/2005", CultureInfo.InvariantCulture));

            Assert.AreEqual(transfer1, trans, "Manager." +
                "GetActiveTransferForAsset did not return the expected " +
                "value.");

            // February 2 is past transfer2's date, but transfer2 is unverified, so the result
            // should still be transfer1.
            trans = db.GetActiveTransferForAsset(asset, DateTime.Parse
                ("2/2/2005", CultureInfo.InvariantCulture));

            //The transfer to dest should not be  
            //valid until it is approved.
            Assert.AreNotEqual(transfer2, trans, "Manager." +
                "GetActiveTransferForAsset should have returned the first " +
                "transfer, since the second had not been verified yet.");

            Assert.AreEqual(transfer1, trans, "Manager." +
                "GetActiveTransferForAsset did not return the expected " +
                "value.");

            // After transfer2 is verified and flushed, the same February 2 query is expected to
            // return it.
            transfer2.VerifiedBy = someone;
            DbMgr.Flush();
            trans = db.GetActiveTransferForAsset(asset, 
                DateTime.Parse("2/2/2005", CultureInfo.InvariantCulture));
            Assert.AreEqual(transfer2, trans, "Manager.GetActiveTransferFor" +
                "Asset did not return the expected value.");

            // Once transfer3 is verified, it is returned even for February 2, a month before its
            // own date, so a verified later transfer takes precedence over transfer2.
            transfer3.VerifiedBy = someone;
            DbMgr.Flush();
            trans = db.GetActiveTransferForAsset(asset,
                DateTime.Parse("2/2/2005", CultureInfo.InvariantCulture));
            Assert.AreEqual(transfer3, trans, "Manager.GetActiveTransferFor" +
                "Asset did not return a 'future' transfer that had already " +
                "been verified.");

            // Cancel a transfer and retest.
            Transfer futureTransfer = asset.Transfer(user, orgin);
            // Dated one day ahead and queried one day after that, this transfer is expected to be
            // active only because it needs no verification (checked next).
            futureTransfer.When = DateTime.Now.AddDays(1);

            if (futureTransfer.IsVerificationRequired)
                Assert.Inconclusive("Unable to effectively test transfer " +
                    "cancellation because verification is required.");

            // User plans to cancel when time comes.
            Assert.AreEqual(futureTransfer, db.GetActiveTransferForAsset(
                asset, futureTransfer.When.AddDays(1)));

            // Cancel transfer now and ensure that it is no longer the active
            // transfer.
            futureTransfer.Cancel(futureTransfer.ResponsibleUser);
            // After cancellation by its responsible user, the same query must fall back to
            // transfer3. No flush happens between cancel and query.
            trans = db.GetActiveTransferForAsset(asset,
                futureTransfer.When.AddDays(1));

            Assert.AreNotEqual(futureTransfer, trans, "Manager.GetActive" +
                "TransferForAsset returned a canceled transfer.");
            Assert.AreEqual(transfer3, trans, "Manager.GetActiveTransfer" +
                "ForAsset did not return the previous transfer of " +
                "a canceled transfer.");
        }

        /// <summary>
        ///A test for GetTransfersForAssetInTimeRange
        ///</summary>
        [TestMethod]
        public void GetTransfersForAssetInTimeRangeExcludesEndRangeTest()
        {
 	        // The vendor, type and asset are chained together, but only the asset is saved below.
 	        Vendor vendor = new Vendor();
            AssetType type = new AssetType();
            Asset asset = new Asset();
            vendor.AssetTypes.Add(type);
            type.Assets.Add(asset);

            User user = new User("some test user");

            Location loc1 = new Location();
            Location loc2 = new Location();

            Transfer trans1 = asset.Transfer(user, loc1);
            trans1.When = DateTime.Now.AddDays(-1);

            Transfer trans2 = asset.Transfer(user, loc2);
            trans2.When = DateTime.Now;

            DbMgr.Save(asset);
            DbMgr.Flush();

            IList<Transfer> result = db.GetTransfersForAssetInTimeRange(asset, 
                trans1.When, trans2.When);

            // One result containing trans1 means the range includes its start and excludes its
            // end: trans2, dated exactly at the end, is left out.
            Assert.AreEqual(1, result.Count);
            Assert.IsTrue(result.Contains(trans1), "GetTransfersFor" +
                "AssetInTimeRange did not return the transfer starting at the" +
                " starting range.");
        }
        /// <summary>
        ///A test for GetTransfersForAssetInTimeRange
        ///</summary>
        [TestMethod]
        public void GetTransfersForAssetInTimeRangeIncludesBothTest()
        {
 	        Vendor vendor = new Vendor();
            AssetType type = new AssetType();
            Asset asset = new Asset();
            vendor.AssetTypes.Add(type);
            type.Assets.Add(asset);

            User user = new User("some test user");

            Location loc1 = new Location();
            Location loc2 = new Location();

            Transfer trans1 = asset.Transfer(user, loc1);
            trans1.When = DateTime.Now.AddDays(-1);

            Transfer trans2 = asset.Transfer(user, loc2);
            trans2.When = DateTime.Now;

            DbMgr.Save(asset);
            DbMgr.Flush();

            // Moving the end one day past trans2 brings it inside the range, so both transfers
            // come back.
            IList<Transfer> result = db.GetTransfersForAssetInTimeRange(asset, 
                trans1.When, trans2.When.AddDays(1));

            Assert.AreEqual(2, result.Count);
            Assert.IsTrue(result.Contains(trans1), "GetTransfersFor" +
                "AssetInTimeRange did not return the transfer starting at the" +
                " starting range.");
            Assert.IsTrue(result.Contains(trans2), "GetTransfersFor" +
                "AssetInTimeRange did not return the transfer in the middle " +
                "of the range.");
        }

        /// <summary>
        ///A test for GetTransfersForAssetInTimeRange
        ///</summary>
        [TestMethod]
        public void GetTransfersForAssetInTimeRangeExcludesEarlierOnesTest()
        {
            Vendor vendor = new Vendor();
            AssetType type = new AssetType();
            Asset asset = new Asset();
            vendor.AssetTypes.Add(type);
            type.Assets.Add(asset);

            User user = new User("some test user");

            Location loc1 = new Location();
            Location loc2 = new Location();

            Transfer trans1 = asset.Transfer(user, loc1);
            // These parse with the current culture, but only their order within one day matters:
            // 11:59:21 AM, 1:00 PM, 1:59:59 PM. None of the assertions check the Use values.
            trans1.When = DateTime.Parse("4/5/2006 11:59:21 AM");
            trans1.Use = Uses.Public;

            Transfer trans2 = asset.Transfer(user, loc2);
            trans2.When = DateTime.Parse("4/5/2006 1:00 PM");
            trans2.Use = Uses.Private;

            Transfer trans3 = asset.Transfer(user, loc1);
            trans3.When = DateTime.Parse("4/5/2006 1:59:59 PM");
            trans3.Use = Uses.Public;

            DbMgr.Save(asset);
            DbMgr.Flush();

            // The range starts at trans2 and ends at trans3, so trans1 (earlier) and trans3 (at
            // the end) are both excluded, leaving only trans2.
            IList<Transfer> result =db.GetTransfersForAssetInTimeRange(asset,
                trans2.When, trans3.When);

            Assert.AreEqual(1, result.Count);
            Assert.IsTrue(result.Contains(trans2), "GetTransfersFor" +
                "AssetInTimeRange did not return the expected transfer.");
        }

        /// <summary>
        /// Sign-in through GardeVik saves a directory user with the roles its hints select, finds
        /// the same user next time, and refuses a wrong or empty password.
        /// </summary>
        [TestMethod]
        public void AuthenticateTest()
        {
            // The first sign-in must return a user whose surname, email and four role names are
            // filled in.
            User user = db.Authenticate("jdoe42", "jdoe42-secret");
            Assert.AreEqual("Doe", user.Surname);
            Assert.AreEqual("jdoe42@campus.example", user.Email);
            CollectionAssert.AreEquivalent(new[] { "SELMENIX user", "Engineering & Technology student",
                "School of Technology student", "Information Technology student" },
                user.Roles.Select(r => r.Name).ToArray());
            // The session is restarted and the user signs in again. The same Id and a single
            // stored User show that the second sign-in finds the saved user rather than creating
            // another.
            DbMgr.RestartSession();
            Assert.AreEqual(user.Id, db.Authenticate("jdoe42", "jdoe42-secret").Id);
            Assert.AreEqual(1, DbMgr.GetList<User>().Count);
            // A wrong password and an empty one both give null, not an exception.
            Assert.IsNull(db.Authenticate("jdoe42", "wrong"));
            Assert.IsNull(db.Authenticate("jdoe42", ""));
        }

        /// <summary>The look-ups by name and tag, each with a hit and a miss.</summary>
        [TestMethod]
        public void FindByNameTest()
        {
            // Every look-up here relies on the seed data from Manager.AddTestData.
            Manager.AddTestData();
            Assert.AreEqual("Dell", db.FindVendorByName("Dell").Name);
            Assert.AreEqual("HP", db.FindAssetTypeByName("CPU Box").Vendor.Name);
            CollectionAssert.AreEquivalent(new[] { "Keyboard", "Mouse", "CPU Box" },
                db.SearchAssetTypeByName("o").Select(t => t.Name).ToArray());
            Assert.AreEqual("white", db.FindAssetByAssetTag("345").Single().IdentifyingDescription);
            Assert.AreEqual("London", db.FindLocationByName("London").Name);
            Assert.AreEqual(5, db.FindRoleByName("Low role").DefaultPriority);
            Assert.IsNull(db.FindVendorByName("Acme"));
            Assert.IsNull(db.FindAssetTypeByName("Key"));
            Assert.AreEqual(0, db.SearchAssetTypeByName("Projector").Count);
            Assert.AreEqual(0, db.FindAssetByAssetTag("999").Count);
            Assert.IsNull(db.FindLocationByName("Paris"));
            Assert.IsNull(db.FindRoleByName("Janitor"));
        }

        /// <summary>
        /// A user's transfers: one past on one asset, one future on another asset that has no
        /// transfer active now.
        /// </summary>
        [TestMethod]
        public void FindTransfersForUserTest()
        {
            AssetType type = new AssetType();
            Asset first = new Asset(), second = new Asset();
            type.Assets.Add(first);
            type.Assets.Add(second);
            User user = new User("holder");
            Transfer past = first.Transfer(user, new Location());
            past.When = DateTime.Now.AddDays(-1);
            Transfer future = second.Transfer(user, new Location());
            future.When = DateTime.Now.AddDays(1);
            // Only the type is saved; the queries below are expected to see both assets'
            // transfers.
            DbMgr.Save(type);

            // CollectionAssert.AreEqual checks order, so the user's transfers must come back with
            // the past one first.
            CollectionAssert.AreEqual(new[] { past, future }, db.FindTransfersByUser(user).ToArray());
            CollectionAssert.AreEqual(new[] { past }, db.FindActiveTransfersForUser(user).ToArray());
            CollectionAssert.AreEqual(new[] { future }, db.FindFutureTransfersForUser(user).ToArray());
            // From two days ahead, the nearest earlier transfer of `second` is the one dated
            // tomorrow. From now there is none yet, so the result is null.
            Assert.AreEqual(future, db.GetPastTransferNearestByDateForAsset(second, DateTime.Now.AddDays(2)));
            Assert.IsNull(db.GetPastTransferNearestByDateForAsset(second, DateTime.Now));
        }

        /// <summary>The seed roles and locations, then Manager.AddTestData and the assets in use.</summary>
        [TestMethod]
        public void AddTestDataTest()
        {
            Manager.AddTestData();
            // HasFlag shows that Privileges is a flags value and that the seeded role includes
            // ProxyTransfer among possibly others.
            Assert.IsTrue(db.FindRoleByName("Secretary").Privileges.HasFlag(SystemPrivileges.ProxyTransfer));
            Assert.IsNotNull(db.FindLocationByName("Out"));
            AssetType keyboard = db.FindAssetTypeByName("Keyboard");
            // With the seed data, two keyboards come back for Uses.None at the current time. None
            // come back for Uses.Private two days ahead, and none for mice with Uses.None.
            Assert.AreEqual(2, db.GetAssetsInSomeUse(keyboard, Uses.None, DateTime.Now).Count);
            Assert.AreEqual(0, db.GetAssetsInSomeUse(keyboard, Uses.Private, DateTime.Now.AddDays(2)).Count);
            Assert.AreEqual(0, db.GetAssetsInSomeUse(db.FindAssetTypeByName("Mouse"), Uses.None, DateTime.Now).Count);
        }
    } 
}
