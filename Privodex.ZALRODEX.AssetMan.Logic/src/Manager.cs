using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using NHibernate;
using NHibernate.Cfg;
using MyNHibernateContrib;
using System.Linq;

namespace Privodex.ZALRODEX.AssetMan.Logic
{
    /// <summary>
    /// Single entry point for queries and user setup; it also hooks schema mapping and seed data
    /// into DbMgr through the static constructor.
    /// </summary>
    public class Manager : DbMgr, IManager
    {
        /// <summary>
        /// User hint to indicate that user is not a SELMENIX user.
        /// </summary>
        public const string NoSelmenixAccountHint = "nonCAEDMuser";

        private static Manager instance;

        /// <summary>
        /// Gets the singleton Manager instance.
        /// </summary>
        public static Manager Instance
        {
            get
            {
                // Lazy creation with no locking, so two threads reaching this at once can each
                // build a Manager; the instance created this way has no UserProvider until one is
                // assigned.
                if (instance == null)
                    instance = new Manager();

                return instance;
            }
        }

        static Manager()
        {
            // The handlers are attached once per AppDomain, before any instance exists, so the
            // mappings and seed data are in place whenever DbMgr builds its configuration.
            DbMgr.InitializeConfiguration += OnInitializeConfiguration;
            DbMgr.InitializeData += DbMgr_InitializeData;
        }

        /// <summary>
        /// The field is static, so setting UserProvider on any Manager changes it for every
        /// Manager, the singleton included.
        /// </summary>
        private static IUserProvider userProvider;

        /// <summary>
        /// Gets or sets the class for providing user authentication.
        /// </summary>
        public IUserProvider UserProvider { get { return userProvider; } set { userProvider = value; } }

        protected Manager(IUserProvider userProvider)
        {
            UserProvider = userProvider;
        }

        protected Manager() { }

        protected static void OnInitializeConfiguration(Configuration config)
        {
            if (config == null)
                throw new ArgumentNullException("config");

            // Registers the NHibernate mappings embedded in this assembly; without it the entity
            // queries below have no mapped classes.
            config.AddAssembly(Assembly.GetExecutingAssembly());
        }

        /// <summary>
        /// Authenticates a user's credentials and retrieves or creates the user record in the database.
        /// </summary>
        /// <param name="username">The user's username.</param>
        /// <param name="password">The password for the user.</param>
        /// <exception cref="InvalidOperationException"><see cref="Manager.UserProvider" />
        /// has not been set.</exception>
        /// <returns>The user, or <c>null</c> if the username and password are
        /// not a valid combination.</returns>
        public User Authenticate(string username, string password)
        {
            if (username == null)
                throw new ArgumentNullException("username");

            if (password == null)
                throw new ArgumentNullException("password");

            if (UserProvider == null)
                throw new InvalidOperationException(
                    string.Format(CultureInfo.InvariantCulture,
                        ExceptionStrings.AttributeMustBeSetFirst, "UserProvider"));

            // A failed check returns null rather than throwing, so callers must test the result.
            if (!UserProvider.Authenticate(username, password))
                return null;

            // Only a user with no stored record gets roles from hints; an existing user keeps its
            // stored roles even if the provider's hints change.
            User user = FindUserByUsername(username);
            if (user == null)
            {
                string roleHints;
                user = UserProvider.CreateNewUser(username, password, out roleHints);

                // Roles must be attached before Save so the new user is persisted with its role
                // set in one step.
                AddRolesToUser(user, roleHints);
                DbMgr.Session.Save(user);
            }

            return user;
        }

        /// <summary>
        /// Seeds roles and the fixed locations; the role Hint values here are the tokens
        /// AddRolesToUser matches against provider hints.
        /// </summary>
        protected static void DbMgr_InitializeData()
        {
            // create the admin
            Role admin = new Role();
            admin.Name = "Administrator";
            admin.DefaultPrivilege = TransferPrivileges.All;
            admin.Privileges = SystemPrivileges.All;
            admin.Hint = "Administrator";
            DbMgr.Save(admin);
            // Priorities order competing claims between users: a higher number wins in Cancel, so
            // the Secretary at 100 outranks every student and faculty role.
            PrepareInitialRole("SELMENIX user", 0, TransferPrivileges.None,
                "selmenix");
            PrepareInitialRole("Engineering & Technology student", 10,
                TransferPrivileges.RequestTransfer, "et ugrad");
            PrepareInitialRole("School of Technology student", 20,
                TransferPrivileges.RequestTransfer, "sot ugrad");
            PrepareInitialRole("Information Technology student", 30,
                TransferPrivileges.RequestTransfer, "it ugrad");
            PrepareInitialRole("Engineering & Technology faculty", 15,
                TransferPrivileges.ScheduleTransfer, "et faculty");
            PrepareInitialRole("School of Technology faculty", 25,
                TransferPrivileges.ScheduleTransfer, "sot faculty");
            PrepareInitialRole("Information Technology faculty", 35,
                TransferPrivileges.ScheduleTransfer, "it faculty");
            // A null hint means no provider hint ever matches, so this role is never assigned
            // automatically.
            Role secretary = PrepareInitialRole("Secretary", 100,
                TransferPrivileges.All, null);
            // Privileges are set after the Save inside PrepareInitialRole, so they reach the
            // database only if the session flushes this change later.
            secretary.Privileges = SystemPrivileges.ControlAssets |
                SystemPrivileges.ProxyTransfer | SystemPrivileges.AdministerAccounts;

            // this is the set of locations that are always available
            DbMgr.Save(new Location("None"));
            DbMgr.Save(new Location("Out"));
        }

        private static Role PrepareInitialRole(string name, int priority, TransferPrivileges privileges, string hint)
        {
            Role role = new Role(name);
            role.DefaultPriority = priority;
            role.DefaultPrivilege = privileges;
            role.Hint = hint;
            DbMgr.Save(role);
            return role;
        }

        public static void AddRolesToUser(User user, string roleHints)
        {
            // Each hint must appear as whole words, so "it faculty" matches "it faculty" but not
            // "bit faculty". A role with a null or empty hint is skipped. A null roleHints makes
            // Regex.IsMatch throw once any role has a hint.
            foreach (Role role in DbMgr.GetList<Role>())
                if (!string.IsNullOrEmpty(role.Hint) &&
                        System.Text.RegularExpressions.Regex.IsMatch(roleHints,
                            @"\b" + System.Text.RegularExpressions.Regex.Escape(role.Hint) + @"\b"))
                    user.Roles.Add(role);
        }

        public static void AddTestData()
        {
            Vendor vendorTemp = new Vendor();
            vendorTemp.Name = "Dell";
            DbMgr.Save(vendorTemp);

            AssetType anAssetType = new AssetType("Keyboard");
            AssetType anAssetType1 = new AssetType("Mouse");
            AssetType anAssetType2 = new AssetType("CPU Box");
            vendorTemp.AssetTypes.Add(anAssetType);
            vendorTemp.AssetTypes.Add(anAssetType1);

            Vendor vendorTemp2 = new Vendor();
            vendorTemp2.Name = "HP";
            DbMgr.Save(vendorTemp2);
            vendorTemp2.AssetTypes.Add(anAssetType2);

            Asset anAsset = new Asset();
            Asset anAsset1 = new Asset();
            anAsset.SerialNumber = "123";
            anAsset1.SerialNumber = "345";
            anAsset.IdentifyingDescription = "black";
            anAsset1.IdentifyingDescription = "white";        
            anAsset.Tag = "123";
            anAsset1.Tag = "345";
            anAssetType.Assets.Add(anAsset);
            anAssetType.Assets.Add(anAsset1);

            anAssetType.IsMovable = true;
            anAssetType1.IsMovable = true;
            anAssetType2.IsMovable = true;

            User aUser = new User();
            Role aRole = new Role();
            aUser.Username = "dummyUser";
            aRole.Name = "Low role";
            aRole.DefaultPriority = 5;
            aRole.DefaultPrivilege = TransferPrivileges.All;
            aRole.Users.Add(aUser);

            // Each Transfer call below adds a move for the asset. The later ones are dated 1, 3, 6
            // and 9 days ahead, giving a timeline to look up by date.
            Transfer transferA = anAsset.Transfer(aUser, new Location("London"));
            transferA.Use = Uses.None;
            DbMgr.Save(transferA);

            Transfer transferB = anAsset1.Transfer(aUser, new Location("NotLondon"));
            transferB.Use = Uses.None;
            DbMgr.Save(transferB);

            Transfer transferC = anAsset1.Transfer(aUser, new Location("bob"));
            transferC.Use = Uses.Private;
            DateTime now = DateTime.Now;
            transferC.When = now.AddDays(1);
            DbMgr.Save(transferC);

            Transfer transferD = anAsset1.Transfer(aUser, new Location("joe"));
            transferD.Use = Uses.None;
            transferD.When = now.AddDays(3);
            DbMgr.Save(transferD);

            Transfer transferE = anAsset1.Transfer(aUser, new Location("juan"));
            transferE.Use = Uses.Private;
            transferE.When = now.AddDays(6);
            DbMgr.Save(transferE);

            Transfer transferF = anAsset1.Transfer(aUser, new Location("juanita"));
            transferF.Use = Uses.None;
            transferF.When = now.AddDays(9);
            DbMgr.Save(transferF);
        }

        /// <summary>
        /// Finds a user in the database for the specified username.
        /// </summary>
        /// <param name="username">The username to check.</param>
        /// <returns>A <see cref="User" />, or <c>null</c> if there was no match.</returns>
        public User FindUserByUsername(string username)
        {
            if (username == null)
                throw new ArgumentNullException("username");

            // Passing the username as a positional parameter keeps it out of the query text.
            IList found = DbMgr.Session.CreateQuery(
                "from User u where u.Username = ?").SetString(0, username).List();
            if (found.Count == 0)
                return null;

            System.Diagnostics.Debug.Assert(found.Count <= 1,
                "Username field should be unique.");

            return (User)found[0];
        }

        /// <summary>
        /// Finds a role in the database for the specified role name.
        /// </summary>
        /// <param name="name">The role name to check.</param>
        /// <returns>A <see cref="Role" />, or <c>null</c> if there was no match.</returns>
        public Role FindRoleByName(string name)
        {
            // An empty name is rejected as well as null, unlike the other finders.
            if (string.IsNullOrEmpty(name))
                throw new ArgumentNullException("name");

            IList found = DbMgr.Session.CreateQuery(
                "from Role r where r.Name = ?").SetString(0, name).List();
            if (found.Count == 0)
                return null;

            System.Diagnostics.Debug.Assert(found.Count <= 1,
                "Name field should be unique.");

            return (Role)found[0];
        }

        // Finds all the assets that are at Location 'location' as of the specified date.
        public ICollection<Asset> FindAssetByLocation(Location where, DateTime when)
        {
            // handle erroneous condition of original method parameter location being null
            if (where == null)
                throw new ArgumentNullException("location");

            // Initialize place to hold the "found" assets
            List<Asset> found = new List<Asset>();

            // Loop through all assets to find desired "where"
            foreach (Asset currentAsset in DbMgr.GetList<Asset>()) 
            {
                
                // Takes the location from the move active at that date, so an asset with no
                // transfer by then belongs to no location and is left out.
                Transfer currentTransfer = currentAsset.GetActiveTransfer(when);
                if (currentTransfer == null)
                    continue; // Do not add if there is no defined location
                
                if(where.Equals(currentTransfer.Where))
                    found.Add(currentAsset);
            }

            // Return collection containing all found "where" values
            return found;
        }

        public IList<AssetType> SearchAssetTypeByName(string substring)
        {
            IList list = DbMgr.Session.CreateQuery(
                    "from AssetType a where a.Name like ?").SetString(0, '%' + substring + '%').List();

            return new MyNHibernateContrib.GenericCollections.IListWrapper<AssetType>(list);
        }

        public IList<Asset> FindAssetByAssetTag(string tag)
        {
            IList list = DbMgr.Session.CreateQuery(
                    "from Asset a where a.Tag = ?").SetString(0, tag).List();

            return new MyNHibernateContrib.GenericCollections.IListWrapper<Asset>(list);
        }

        public AssetType FindAssetTypeByName(string name)
        {
            IList found = DbMgr.Session.CreateQuery(
                    "from AssetType a where a.Name = ?").SetString(0, name).List();
            if (found.Count == 0)
                return null;

            System.Diagnostics.Debug.Assert(found.Count <= 1,
                "Name field should be unique.");

            return (AssetType)found[0];
        }

        public Location FindLocationByName(string name)
        {
            IList found = DbMgr.Session.CreateQuery(
                    "from Location l where l.Name = ?").SetString(0, name).List();
            if (found.Count == 0)
                return null;

            System.Diagnostics.Debug.Assert(found.Count <= 1,
                "Name field should be unique.");

            return (Location)found[0];
        }

        public Vendor FindVendorByName(string name)
        {
            IList found = DbMgr.Session.CreateQuery(
                    "from Vendor v where v.Name = ?").SetString(0, name).List();
            if (found.Count == 0)
                return null;

            System.Diagnostics.Debug.Assert(found.Count <= 1,
                "Name field should be unique.");

            return (Vendor)found[0];
        }

        /// <summary>
        /// Finds the transfer for an Asset object that
        /// will be active at the given date (n.b. not necessarily the time that
        /// it was ultimately recorded or executed).
        /// </summary>
        /// <remarks>
        /// The order in which the transfers are sent to NHibernate matters.
        /// If we asked by transfer time, then that caused a MySQL optimizer bug.
        /// By asking by "when", we also make sure we deal with old, out-of-order data.
        /// </remarks>
        /// <param name="asset">The asset.</param>
        /// <param name="asOfDate">The date at which the transfer is active.</param>
        /// <returns>A <see cref="Transfer" />, or <c>null</c> if the asset wasn't defined yet.</returns>
        public Transfer GetActiveTransferForAsset(Asset asset, DateTime asOfDate)
        {
            if (asset == null)
                throw new ArgumentNullException("asset");

            // A transfer counts if it is due by the date or has already been verified, even when
            // verified early for a later date. Canceled transfers never count, and only the newest
            // by When is fetched.
            IList found = DbMgr.Session.CreateQuery(
                    "from Transfer t " +
                    "where t.Asset.id = :asset and " +
                        "(t.When <= :when or t.VerifiedBy is not null) and " +
                        "t.CanceledBy is null " +
                    "order by t.When desc"
                ).SetDateTime("when", asOfDate).SetInt32("asset", asset.Id).SetMaxResults(1).
                    List();
            if (found.Count == 0)
                return null;

            System.Diagnostics.Debug.Assert(found.Count == 1,
                "A maximum of one result was expected.");

            Transfer result = (Transfer)found[0];
            // A move to a new location that nobody has verified yet is not in effect, so the
            // search steps back to earlier transfers until it finds one that is. Null means none
            // qualifies.
            while (result != null && result.IsVerificationRequired && result.VerifiedBy == null)
                result = result.GetPreviousTransfer();

            return result;
        }

        // this will return a transfer even if post-dated and there's a verification issue
        // for the latest date.
        public Transfer GetPastTransferNearestByDateForAsset(Asset asset, DateTime asOfDate)
        {
            if (asset == null)
                throw new ArgumentNullException("asset");

            // Unlike the active lookup, this ignores cancellation and verification, so it can
            // return a canceled or unverified transfer.
            IList found = DbMgr.Session.CreateQuery(
                    "from Transfer t " +
                    "where t.Asset.id = :asset and " +
                        "t.When <= :when " +
                    "order by t.When desc"
                ).SetDateTime("when", asOfDate).SetInt32("asset", asset.Id).SetMaxResults(1).
                    List();
            if (found.Count == 0)
                return null;

            System.Diagnostics.Debug.Assert(found.Count == 1,
                "A maximum of one result was expected.");

            return (Transfer)found[0];
        }

        public IList<Transfer> GetTransfersForAssetInTimeRange(Asset asset, DateTime? start, DateTime? finish)
        {
            if (asset == null)
                throw new ArgumentNullException("asset");

            // Results are half-open by date, start <= When < finish. A null start or finish leaves
            // that side unbounded.
            IList found = DbMgr.Session.CreateQuery(
                    "from Transfer t " +
                    "where t.Asset.id = :asset and " +
                        "t.When >= :start and t.When < :finish " +
                    "order by t.When asc"
                ).SetDateTime("start", start ?? DateTime.MinValue).
                    SetDateTime("finish", finish ?? DateTime.MaxValue).
                    SetInt32("asset", asset.Id).List();

            IList found2 = DbMgr.Session.CreateQuery(
                    "from Transfer t " +
                    "where t.Asset.id = :asset and " +
                        "t.When < :start " +
                    "order by t.When desc"
                ).SetDateTime("start", start ?? DateTime.MinValue).
                    SetInt32("asset", asset.Id).SetMaxResults(1).List();

            List<Transfer> final = new List<Transfer>(found.Count + 1);

            // If nothing falls exactly on start, the latest earlier transfer is put first, because
            // it is the move still in effect when the range opens. Example: transfers on days 1
            // and 5 with start on day 3 give day 1, then day 5.
            if (start != null && (found.Count == 0 || ((Transfer)found[0]).When > start) && found2.Count > 0)
                final.Add((Transfer)found2[0]);

            final.AddRange(new MyNHibernateContrib.GenericCollections.IEnumerableWrapper<Transfer>(found));

            return final;
        }

        public ICollection<Asset> GetAssetsInSomeUse(AssetType assetType, Uses use, DateTime asOfDate)
        {
            if (assetType == null)
                throw new ArgumentNullException("assetType");

            List<Asset> result = new List<Asset>();
            foreach (Asset asset in assetType.Assets)
            {
                Transfer transfer = asset.GetActiveTransfer(asOfDate);
                // Counts an asset whose active transfer has the requested use. An asset with no
                // active transfer counts only when the requested use is Uses.None.
                if ((transfer == null || transfer.Use == use) &&
                        (transfer != null || use == Uses.None))
                    result.Add(asset);
            }

            return result;
        }

        public IList<Transfer> FindTransfersByUser(User user)
        {
            if (user == null)
                throw new ArgumentNullException("user");

            // if we asked by transfer time, then that caused a MySQL optimizer bug
            // we also make sure we deal with old, out-of-order data which is set
            // with time in the past rather than future
            IList found = DbMgr.Session.CreateQuery(
                    "from Transfer t where t.ResponsibleUser.id = :who " +
                    "order by t.When"
                ).SetInt32("who", user.Id).List();

            return new MyNHibernateContrib.GenericCollections.IListWrapper<Transfer>(found);
        }

        /// <summary>
        /// Finds active transfers for user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <returns>List of active transfers for user.</returns>
        public IList<Transfer> FindActiveTransfersForUser(User user)
        {
            if (user == null)
                throw new ArgumentNullException("user");

            List<Transfer> result = new List<Transfer>();
            // Each IsActive check runs a fresh active-transfer lookup, so this costs one query per
            // transfer of the user.
            foreach (Transfer transfer in FindTransfersByUser(user))
                if (transfer.IsActive)
                    result.Add(transfer);

            return result;
        }

        public IList<Transfer> FindFutureTransfersForUser(User user)
        {
            if (user == null)
                throw new ArgumentNullException("user");

            List<Transfer> result = new List<Transfer>();
            foreach (Transfer transfer in FindTransfersByUser(user))
                if (transfer.IsInFuture)
                    result.Add(transfer);

            return result;
        }
    }
}
