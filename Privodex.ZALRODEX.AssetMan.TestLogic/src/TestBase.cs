/*
 * Shared base for the test classes. A static constructor runs once to set up logging, hook
 * database creation onto session opening, and install the user provider on Manager.Instance.
 * TestCleanup then ends the session and drops the database after each test.
 */
using Microsoft.VisualStudio.TestTools.UnitTesting;
using Privodex.ZALRODEX.AssetMan.Logic;
using Privodex.ZALRODEX.AssetMan.Providers;
using MyNHibernateContrib;

namespace Privodex.ZALRODEX.AssetMan.TestLogic
{
    public class TestBase
    {
        /// <summary>
        /// Gets or sets the test context which provides
        /// information about and functionality for the current test run.
        /// </summary>
        public TestContext TestContext
        {
            get
            {
                return testContextInstance;
            }
            set
            {
                testContextInstance = value;
            }
        }
        private TestContext testContextInstance;

        static TestBase() {
            log4net.Config.DOMConfigurator.Configure();
            // Each time DbMgr opens a session, the schema is built unless it was built recently,
            // so tests get a database without creating it themselves.
            DbMgr.OpeningSession += delegate() { if (!DbMgr.RecentlyConstructed) DbMgr.ConstructDatabase(); };
            Manager.Instance.UserProvider = new GardeVik();
        }

        protected Manager db
        {
            get { return Manager.Instance; }
        }

        [TestInitialize()]
        public virtual void TestInitialize()
        {
        }

        [TestCleanup()]
        public virtual void TestCleanup()
        {
            try
            {
                if (DbMgr.IsSessionActive) DbMgr.EndSession();
            }
            catch (NHibernate.AssertionFailure)
            {
                // An NHibernate AssertionFailure while ending the session leads to a rollback
                // instead of failing the cleanup.
                DbMgr.Rollback();
            }
            // This runs whether ending the session succeeded or was rolled back after an
            // AssertionFailure.
            if (DbMgr.RecentlyConstructed) DbMgr.DestructDatabase();
        }
    }
}
