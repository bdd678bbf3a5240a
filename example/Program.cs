/*
 * Runs the library end to end from the command line, using one shared DbMgr session from schema
 * build to booking. It builds the database with the GardeVik provider, signs in the user given as
 * arguments, loads sample data and prints look-ups, then books a keyboard for that user. After the
 * session ends, it sends an e-mail and polls the SMTP pickup folder for it. Exit codes: 0 when the
 * e-mail file appears, 1 on failed sign-in or no e-mail, 2 on wrong usage.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Configuration;
using System.Net.Mail;
using System.Threading;
using MyNHibernateContrib;
using Privodex.ZALRODEX.AssetMan.Logic;
using Privodex.ZALRODEX.AssetMan.Providers;

namespace Example
{
    /// <summary>
    /// Uses the library as a host application would: GardeVik signs a directory user in, Manager
    /// answers the look-ups, and the user takes possession of an asset and is told by e-mail.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Exactly a user name and a password are needed; any other count returns 2 before the
            // database is touched.
            if (args.Length != 2)
            {
                Console.WriteLine("usage: Example.exe USER PASSWORD");
                return 2;
            }
            Manager db = Manager.Instance;

            // 1. the provider, then the schema with Manager's seed roles and locations
            db.UserProvider = new GardeVik();
            DbMgr.ConstructDatabase();
            Console.WriteLine("1. Database built. Roles: {0}; locations: {1}",
                Names(DbMgr.GetList<Role>()), Names(DbMgr.GetList<Location>()));

            // 2. sign-in through the campus directory
            User user = db.Authenticate(args[0], args[1]);
            // On failed sign-in the session is still ended, which commits the schema and seed data
            // already saved, before returning 1.
            if (user == null)
            {
                Console.WriteLine("2. Sign-in failed for {0}.", args[0]);
                DbMgr.EndSession();
                return 1;
            }
            Console.WriteLine("2. Signed in: {0} {1} <{2}>, telephone {3}; roles: {4}",
                user.GivenName, user.Surname, user.Email, user.Telephone, Names(user.Roles));

            // 3. the sample data and the look-ups over it
            Manager.AddTestData();
            // The rest of the run relies on AddTestData having created a type named "Keyboard"; a
            // null here makes the read of keyboard.Vendor throw.
            AssetType keyboard = db.FindAssetTypeByName("Keyboard");
            Console.WriteLine("3. Vendor 'Dell': {0}; asset type 'Keyboard': {1} by {2}",
                db.FindVendorByName("Dell"), keyboard, keyboard.Vendor);
            Console.WriteLine("   Asset types like 'o': {0}", Names(db.SearchAssetTypeByName("o")));
            Console.WriteLine("   Asset tagged '345': {0}", Names(db.FindAssetByAssetTag("345").Select(a => a.IdentifyingDescription)));
            Console.WriteLine("   Location 'Out': {0}; role 'Secretary': {1}; user 'dummyUser': {2}",
                db.FindLocationByName("Out"), db.FindRoleByName("Secretary"), db.FindUserByUsername("dummyUser"));
            Console.WriteLine("   Assets in London now: {0}", Names(db.FindAssetByLocation(db.FindLocationByName("London"), DateTime.Now).Select(a => a.Tag)));
            foreach (Asset asset in keyboard.Assets)
            {
                Transfer active = db.GetActiveTransferForAsset(asset, DateTime.Now);
                Console.WriteLine("   Asset {0}: now at {1} with {2}; last transfer to {3}",
                    asset.Tag, active.Where, active.ResponsibleUser, asset.LastTransfer.Where);
            }

            // 4. the signed-in user asks for a keyboard over a coming window and takes one
            DateTime start = DateTime.Now.AddHours(1), finish = DateTime.Now.AddDays(2);
            ICollection<Asset> available, preemptible;
            // The window runs from one hour to two days from now, and both out lists are read
            // below, so both must be filled.
            user.GetPossessionOptions(keyboard, start, finish, out available, out preemptible);
            Console.WriteLine("4. Keyboards free from {0:g} to {1:g}: {2}; preemptible: {3}",
                start, finish, Names(available.Select(a => a.Tag)), Names(preemptible.Select(a => a.Tag)));
            // Asks for one keyboard, taken to location "Out" until finish; taken[0] assumes at
            // least one transfer came back.
            IList<Transfer> taken = user.TakePossession(keyboard, 1, start, db.FindLocationByName("Out"), Uses.Private, finish);
            Console.WriteLine("   Took asset {0} to {1}, back by {2:g}", taken[0].Asset.Tag, taken[0].Where, finish);
            Console.WriteLine("   Transfers of {0}: {1}; active: {2}; future: {3}", user,
                db.FindTransfersByUser(user).Count, db.FindActiveTransfersForUser(user).Count, db.FindFutureTransfersForUser(user).Count);
            // Commits the sample data and the booking; any later DbMgr call would open a fresh
            // session.
            DbMgr.EndSession();

            // 5. the e-mail, written to the pickup folder of App.config
            string folder = ((SmtpSection)ConfigurationManager.GetSection("system.net/mailSettings/smtp"))
                .SpecifiedPickupDirectory.PickupDirectoryLocation;
            Directory.CreateDirectory(folder);
            // Set one second back so that a file stamped within the same second still passes the
            // LastWriteTime >= sent test below.
            DateTime sent = DateTime.Now.AddSeconds(-1);
            user.SendEmail(new MailMessage("assetman@campus.example", user.Email, "Your keyboard",
                string.Format("Keyboard {0} is yours from {1:g} to {2:g}.", taken[0].Asset.Tag, start, finish)));
            // Polls up to 100 times at 100 ms, about ten seconds in all, before reporting that no
            // e-mail appeared.
            for (int i = 0; i < 100; i++)
            {
                // Any .eml file written since sent counts, so the first match found is reported.
                string message = new DirectoryInfo(folder).GetFiles("*.eml")
                    .Where(f => f.LastWriteTime >= sent).Select(f => f.FullName).FirstOrDefault();
                if (message != null)
                {
                    Console.WriteLine("5. E-mail to {0} written to {1}", user.Email, message);
                    return 0;
                }
                Thread.Sleep(100);
            }
            Console.WriteLine("5. No e-mail appeared in {0}", folder);
            return 1;
        }

        /// <summary>
        /// Joins each item's ToString with ", "; an empty sequence gives an empty string.
        /// </summary>
        private static string Names<T>(IEnumerable<T> items)
        {
            return string.Join(", ", items);
        }
    }
}
