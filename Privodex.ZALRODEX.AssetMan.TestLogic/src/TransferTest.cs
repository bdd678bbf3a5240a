/*
 * Tests Transfer on its own and within the asset workflow. Simple tests check that When, Where and
 * Asset are set, that a new Transfer's When is close to now, that Cancel rejects null, and that a
 * bare Transfer has not occurred. Others place an Asset in an AssetType and create transfers
 * through Asset.Transfer or User.TakePossession. They then check when verification is needed,
 * HasOccurred against past and future times, persistence across a session restart, and which
 * approvals, verifications and cancellations users with different roles and priorities may
 * perform.
 */
using System;
using System.Linq;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Privodex.ZALRODEX.AssetMan.Logic;
using MyNHibernateContrib;
using NHibernate;

namespace Privodex.ZALRODEX.AssetMan.TestLogic
{
    /// <summary>
    ///This is a test class for TransferTest and is intended
    ///to contain all TransferTest Unit Tests
    ///</summary>
    [TestClass()]
    public class TransferTest : TestBase
    {
        /// <summary>
        ///A test for CanceledBy
        ///</summary>
        [TestMethod()]
        [ExpectedException(typeof(ArgumentNullException))]
        public void CancelNullTest()
        {
            Transfer target = new Transfer();
            User user = null; 
            // A null user must throw ArgumentNullException, as the ExpectedException attribute
            // requires; the test fails if Cancel returns normally.
            target.Cancel(user);
        }

        /// <summary>
        ///A test for When
        ///</summary>
        [TestMethod()]
        public void WhenTest()
        {
            Transfer target = new Transfer();
            // A time one week in the past shows that When accepts a value other than its initial
            // current time.
            DateTime expected = DateTime.Now.Subtract(TimeSpan.FromDays(7));
            target.When = expected;
            Assert.AreEqual(expected, target.When, "AssetManLogic.Transfer.When was not set correctly.");
        }

        /// <summary>
        ///A test for InitialWhen
        ///</summary>
        [TestMethod()]
        public void InitialWhenTest()
        {
            Transfer target = new Transfer();
            // Up to ten seconds may pass between construction and this check; for example, a When
            // of now minus 3 s passes, while minus 12 s fails.
            Assert.IsTrue(DateTime.Now - target.When < TimeSpan.FromSeconds(10), "Transfer did not initialize with time of occurrence to be the current time.");
        }

        /// <summary>
        ///A test for Where
        ///</summary>
        [TestMethod()]
        public void WhereTest()
        {
            Transfer target = new Transfer(); 
            Location expected = new Location();
            target.Where = expected;
            // AreSame requires the very Location instance that was assigned, not just an equal
            // one.
            Assert.AreSame(expected, target.Where, "AssetManLogic.Transfer.Where was not set correctly.");
        }
        /// <summary>
        ///A test for Transfer
        ///</summary>
        [TestMethod()]
        public void TransferPersistenceTest()
        {
            Asset asset = new Asset();
            AssetType assetType = new AssetType();
            // The asset is placed in an asset type before any transfer is made, as every test here
            // that creates transfers for an asset does.
            assetType.Assets.Add(asset);
            Role role = new Role();
            // This privilege links the asset type and the role. user joins the role, though the
            // transfer below is made by a separate new User.
            TransferPrivilege transferPrivilege = new TransferPrivilege(
                assetType, role, TransferPrivileges.ApproveTransfer);
            User user = new User();
            user.Username = "some id";
            role.Users.Add(user);
            Transfer transfer = asset.Transfer(new User(), new Location());
            // Asset.Transfer is expected to attach the new transfer to the asset; if it does not,
            // the remaining checks would not apply.
            if (transfer.Asset != asset) Assert.Inconclusive("Transfer.Asset not initialized as expected.");
            transfer.Notes = "some notes";
            transfer.ResponsibleUser = new User();
            transfer.ResponsibleUser.Username = "some other id";
            transfer.Use = Uses.Public;
            transfer.When = DateTime.Now.Subtract(TimeSpan.FromDays(2));
            transfer.Where = new Location();
            // Only the transfer is saved, yet the reloaded Asset, users and locations are compared
            // below, so the save has to carry them.
            DbMgr.Save(transfer);

            DbMgr.RestartSession();

            Transfer transfer2 = DbMgr.Get<Transfer>(transfer.Id);

            if (transfer == transfer2) Assert.Inconclusive("Unable to verify correct persistence because object references are the same.");

            Assert.AreEqual(transfer.ApprovedBy, transfer2.ApprovedBy, "Transfer.ApprovedBy attribute not persisted.");
            Assert.AreEqual(transfer.Notes, transfer2.Notes, "Transfer.Notes attribute not persisted.");
            Assert.AreEqual(transfer.ResponsibleUser, transfer2.ResponsibleUser, "Transfer.ResponsibleUser attribute not persisted.");
            Assert.AreEqual(transfer.Use, transfer2.Use, "Transfer.Use attribute not persisted.");
            // When is compared as text, so differences below a second, which the default string
            // format does not show, are ignored after the round trip.
            Assert.AreEqual(transfer.When.ToString(), transfer2.When.ToString(), "Transfer.When attribute not persisted.");
            Assert.AreEqual(transfer.Where, transfer2.Where, "Transfer.Where attribute not persisted.");
            Assert.AreEqual(transfer.VerifiedBy, transfer2.VerifiedBy, "Transfer.VerifiedBy attribute not persisted.");
            Assert.AreEqual(transfer.CanceledBy, transfer2.CanceledBy, "Transfer.CanceledBy attribute not persisted.");
            Assert.AreEqual(transfer.Asset, transfer2.Asset, "Transfer.Asset attribute not persisted.");
        }

        /// <summary>
        ///A test for IsVerificationRequired
        ///</summary>
        [TestMethod()]
        public void IsVerificationRequiredNegativeFirstTransferTest()
        {
            Transfer target = new Transfer();
            target.Where = new Location();
            // Adding to a fresh asset's Transfers makes this its only transfer; the test expects
            // no verification for it even though Where is set.
            new Asset().Transfers.Add(target);
            Assert.IsFalse(target.IsVerificationRequired, "AssetManLogic.Transfer.IsVerificationRequired was set to false when a change of location was set.");
        }

        /// <summary>
        ///A test for IsVerificationRequired
        ///</summary>
        [TestMethod()]
        public void IsVerificationRequiredPositiveTest2()
        {
            AssetType assetType = new AssetType("some type");
            Asset target = new Asset();
            assetType.Assets.Add(target);
            Location location1 = new Location("origin");
            Location location2 = new Location("destination");
            User user = new User("some user");
            Transfer first = target.Transfer(user, location1);
            // The second parsed time is later than the first whether the strings are read month
            // first or day first, so target2 is always the later transfer.
            first.When = DateTime.Parse("1/1/2005");
            Transfer target2 = target.Transfer(user, location2);
            target2.When = DateTime.Parse("2/1/2005");
            
            // The asset is saved before the check, and the later transfer, which moves from
            // location1 to location2, is expected to need verification.
            DbMgr.Save(target);
            Assert.IsTrue(target2.IsVerificationRequired, "AssetManLogic.Transfer.IsVerificationRequired was set to false when a change of location was set.");
        }

        /// <summary>
        ///A test for IsVerificationRequired
        ///</summary>
        [TestMethod()]
        public void IsVerificationRequiredNegativeTest()
        {
            Transfer target = new Transfer();
            new Asset().Transfers.Add(target); // this puts the transfer into an asset
            Assert.IsFalse(target.IsVerificationRequired, "AssetManLogic.Transfer.IsVerificationRequired was set to true when no change of location was set.");
        }

        [TestMethod()]
        public void AssetTest()
        {
            Transfer target = new Transfer();
            Asset expected = new Asset();
            // As with the other owner collections, adding the transfer is expected to set its
            // Asset back-reference to this exact instance.
            expected.Transfers.Add(target);            
            Assert.AreSame(expected, target.Asset, "AssetManLogic.Transfer.Asset was not set correctly.");
        }

        /// <summary>
        ///A test for Where
        ///</summary>
        [TestMethod()]
        public void InitialTransferTest()
        {
            Asset target = new Asset();
            new AssetType().Assets.Add(target);
            User user = new User(); 
            Location to = new Location();              
            // There is no assertion: the test passes if the first transfer of an asset in a type
            // is created without throwing.
            target.Transfer(user, to); 
        }

        [TestMethod()]
        public void HasOccurredWithoutDetailsTest()
        {
            Transfer target = new Transfer();
            // With no asset, location or approvals, HasOccurred must be false.
            Assert.IsFalse(target.HasOccurred, "Transfer without any details could not have occurred.");
        }

        /// <summary>
        /// HasOccurred Test
        /// </summary>
        [TestMethod()]
        public void HasOccurredTest()
        {
            Asset asset = new Asset();
            new AssetType().Assets.Add(asset);
            
            Role userRole = new Role();
            // approvingUser's role grants both approval and verification, and below that user is
            // set as the transfer's VerifiedBy.
            userRole.DefaultPrivilege = TransferPrivileges.ApproveTransfer | TransferPrivileges.VerifyTransfer;
            User approvingUser = new User();
            userRole.Users.Add(approvingUser);
            
            User user = new User();
            new Role { DefaultPriority = 10, DefaultPrivilege= TransferPrivileges.ApproveTransfer }.Users.Add(user);

            Transfer old = asset.Transfer(new User(), new Location());
            // An earlier transfer one day back, so that target is not the asset's first transfer.
            old.When = DateTime.Now.AddDays(-1);

            Transfer target = asset.Transfer(new User(), new Location());
            target.VerifiedBy = approvingUser;
            target.When = DateTime.Now.AddDays(1);
            // With VerifiedBy set, HasOccurred is expected to follow When alone: false one day
            // ahead, true one day back.
            Assert.IsFalse(target.HasOccurred, "Transfer.HasOccurred was not false before transfer happened.");
            target.When = DateTime.Now.AddDays(-1);
            Assert.IsTrue(target.HasOccurred, "Transfer.HasOccurred was not true when transfer happened in the past.");

            // A following transfer to the same location is added; the checks repeat to show that
            // target's HasOccurred still follows its own When.
            Transfer next = asset.Transfer(new User(), target.Where);
            target.When = DateTime.Now.AddDays(1);
            Assert.IsFalse(target.HasOccurred, "Transfer.HasOccurred was not false before transfer happened.");
            target.When = DateTime.Now.AddDays(-1);
            Assert.IsTrue(target.HasOccurred, "Transfer.HasOccurred was not true when transfer happened in the past.");
        }

        /// <summary>
        /// Approval then verification, and their refusals; cancellation by priority; cancelling a
        /// check-out with its check-in.
        /// </summary>
        [TestMethod()]
        public void ApprovalWorkflowTest()
        {
            AssetType type = new AssetType();
            Asset asset = new Asset();
            type.Assets.Add(asset);
            User student = new User("student"), clerk = new User("clerk"), peer = new User("peer");
            // Student's role only allows requesting, and peer's allows everything at default
            // priority 10. Clerk gets every privilege through a privilege at priority 20.
            new Role { DefaultPriority = 10, DefaultPrivilege = TransferPrivileges.RequestTransfer }.Users.Add(student);
            new Role { DefaultPriority = 10, DefaultPrivilege = TransferPrivileges.All }.Users.Add(peer);
            Role clerks = new Role();
            clerks.Users.Add(clerk);
            TransferPrivilege granted = new TransferPrivilege { Privileges = TransferPrivileges.All, Priority = 20 };
            clerks.TransferPrivileges.Add(granted);
            // The same privilege object is added to both clerk's role and this asset type, linking
            // the two.
            type.TransferPrivileges.Add(granted);
            Transfer first = asset.Transfer(clerk, new Location());
            first.When = DateTime.Now.AddDays(-1);
            Transfer move = asset.Transfer(student, new Location());
            move.When = DateTime.Now.AddDays(1);
            DbMgr.Save(asset);

            // first lies one day in the past, and approving or verifying it is expected to be
            // refused with InvalidOperationException.
            Assert.ThrowsException<InvalidOperationException>(() => clerk.ApproveTransfer(first));
            Assert.ThrowsException<InvalidOperationException>(() => clerk.VerifyTransfer(first));
            // Verifying move before it is approved is refused, while the same call succeeds after
            // approval, so approval must come first.
            Assert.ThrowsException<InvalidOperationException>(() => clerk.VerifyTransfer(move));
            // Student lacks the approve privilege, which is reported as a PolicyViolationException
            // rather than an InvalidOperationException.
            Assert.ThrowsException<PolicyViolationException>(() => student.ApproveTransfer(move));
            clerk.ApproveTransfer(move);
            // A second approval of the same transfer is refused.
            Assert.ThrowsException<InvalidOperationException>(() => clerk.ApproveTransfer(move));
            Assert.ThrowsException<PolicyViolationException>(() => student.VerifyTransfer(move));
            clerk.VerifyTransfer(move);
            Assert.AreSame(clerk, move.VerifiedBy);
            // Likewise, a second verification is refused once VerifiedBy is set.
            Assert.ThrowsException<InvalidOperationException>(() => clerk.VerifyTransfer(move));

            // Peer holds all privileges but at priority 10, below clerk's 20; the test expects
            // peer's cancel to be refused while clerk's succeeds.
            Assert.ThrowsException<PolicyViolationException>(() => move.Cancel(peer));
            move.Cancel(clerk);
            Assert.AreSame(clerk, move.CanceledBy);

            // TakePossession is given times two and three days ahead, and the test treats the
            // transfer that follows the check-out as its check-in.
            Transfer checkout = student.TakePossession(asset, DateTime.Now.AddDays(2), new Location(), Uses.Private, DateTime.Now.AddDays(3));
            Transfer checkin = checkout.GetNextTransfer();
            // CancelTransferPair is expected to mark both transfers as canceled by the student,
            // although the student's role only grants RequestTransfer.
            student.CancelTransferPair(checkout, checkin);
            Assert.AreSame(student, checkout.CanceledBy);
            Assert.AreSame(student, checkin.CanceledBy);
        }
    }
}
