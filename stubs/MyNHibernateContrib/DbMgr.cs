// Replacement for the outside library MyNHibernateContrib, which no registry serves: written from
// its callers (Manager, the entities and the tests), with only the members that they use.
using System;
using System.Collections.Generic;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Tool.hbm2ddl;

namespace MyNHibernateContrib
{
    /// <summary>The data-access surface that IManager extends; its callers use DbMgr's statics.</summary>
    public interface IDbMgr
    {
    }

    /// <summary>
    /// Holds one NHibernate session at a time, opened in a transaction on first use, over the
    /// configuration in hibernate.cfg.xml and the mappings that InitializeConfiguration adds.
    /// </summary>
    public class DbMgr : IDbMgr
    {
        private static Configuration configuration;
        private static ISessionFactory factory;
        private static ISession session;
        private static ITransaction transaction;

        /// <summary>Raised once, before the session factory is built, to add the mappings.</summary>
        public static event Action<Configuration> InitializeConfiguration;

        /// <summary>Raised by ConstructDatabase after the schema is made, to save the seed data.</summary>
        public static event Action InitializeData;

        /// <summary>Raised before each new session opens.</summary>
        public static event Action OpeningSession;

        /// <summary>Whether ConstructDatabase ran since the last DestructDatabase.</summary>
        public static bool RecentlyConstructed { get; private set; }

        public static bool IsSessionActive
        {
            get { return session != null && session.IsOpen; }
        }

        private static Configuration Configuration
        {
            get
            {
                if (configuration == null)
                {
                    Configuration config = new Configuration().Configure();
                    if (InitializeConfiguration != null)
                        InitializeConfiguration(config);
                    configuration = config;
                }
                return configuration;
            }
        }

        /// <summary>The current session, opened in a transaction when none is active.</summary>
        public static ISession Session
        {
            get
            {
                if (!IsSessionActive)
                {
                    if (OpeningSession != null)
                        OpeningSession();
                    if (!IsSessionActive)
                    {
                        if (factory == null)
                            factory = Configuration.BuildSessionFactory();
                        session = factory.OpenSession();
                        transaction = session.BeginTransaction();
                    }
                }
                return session;
            }
        }

        /// <summary>Creates the schema of the mapped classes, then saves and commits the seed data.</summary>
        public static void ConstructDatabase()
        {
            // Set first, so that a session opened by the seed step does not build again.
            RecentlyConstructed = true;
            new SchemaExport(Configuration).Create(false, true);
            if (InitializeData != null)
                InitializeData();
            EndSession();
        }

        /// <summary>Drops the schema of the mapped classes.</summary>
        public static void DestructDatabase()
        {
            new SchemaExport(Configuration).Drop(false, true);
            RecentlyConstructed = false;
        }

        public static void Save(object entity)
        {
            Session.SaveOrUpdate(entity);
        }

        /// <summary>Loads an entity by id, after flushing, so that what was deleted is gone.</summary>
        public static T Get<T>(object id)
        {
            Session.Flush();
            return Session.Get<T>(id);
        }

        public static IList<T> GetList<T>() where T : class
        {
            return Session.QueryOver<T>().List();
        }

        public static void Flush()
        {
            Session.Flush();
        }

        /// <summary>Commits the work so far; the session goes on in a new transaction.</summary>
        public static void Commit()
        {
            ISession current = Session;
            transaction.Commit();
            transaction = current.BeginTransaction();
        }

        /// <summary>Ends the session, committing; the next use opens a fresh one with an empty cache.</summary>
        public static void RestartSession()
        {
            EndSession();
        }

        /// <summary>Commits and closes the session, if one is active.</summary>
        public static void EndSession()
        {
            if (!IsSessionActive)
                return;
            try
            {
                transaction.Commit();
            }
            finally
            {
                Close();
            }
        }

        /// <summary>Rolls back and closes the session, if one is active.</summary>
        public static void Rollback()
        {
            if (!IsSessionActive)
                return;
            try
            {
                transaction.Rollback();
            }
            finally
            {
                Close();
            }
        }

        private static void Close()
        {
            session.Close();
            session = null;
            transaction = null;
        }
    }
}
