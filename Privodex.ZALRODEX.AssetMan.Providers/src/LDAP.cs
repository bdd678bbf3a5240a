using System;
using System.DirectoryServices;
using Privodex.ZALRODEX.AssetMan.Providers;

namespace Privodex.Utilities.LDAP
{
    /// <summary>
    /// Details of a person's account in the campus directory.
    /// </summary>
    public class NetIDDetail
    {
        public string NetID { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }
        public string CampusTelephone { get; set; }
        public string HomeTelephone { get; set; }
    }

    /// <summary>
    /// Checks credentials against the campus directory.
    /// </summary>
    public static class Authentication
    {
        /// <summary>
        /// Whether the directory accepts a bind as the entry of this user with this password
        /// </summary>
        /// <param name="username">Campus username (uid)</param>
        /// <param name="password">Campus password</param>
        /// <returns>true if the credentials are valid</returns>
        public static bool IsValidLogin(string username, string password)
        {
            // an empty password would make an anonymous bind, which is no login
            if (string.IsNullOrEmpty(password))
                return false;

            SearchResult account = Lookup.Find(username);
            if (account == null)
                return false;

            // the path is "LDAP://server/dn": the dn follows the server's slash
            string path = account.Path;
            string dn = path.Substring(path.IndexOf('/', path.IndexOf("//") + 2) + 1);
            try
            {
                using (DirectoryEntry login = new DirectoryEntry(Lookup.CampusLdapServer, dn, password, AuthenticationTypes.None))
                using (DirectorySearcher searcher = new DirectorySearcher(login, "(objectClass=*)"))
                {
                    searcher.SearchScope = SearchScope.Base;
                    searcher.FindOne();
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Reads people's details from the campus directory.
    /// </summary>
    public static class Lookup
    {
        internal const string CampusLdapServer = "LDAP://ldap.campus.example/dc=campus,dc=example";

        /// <summary>
        /// Get the details of a user's account
        /// </summary>
        /// <param name="username">Campus username (uid)</param>
        /// <returns>The details, or null if there is no such account</returns>
        public static NetIDDetail getDetails(string username)
        {
            SearchResult account = Find(username);
            if (account == null)
                return null;

            return new NetIDDetail
            {
                NetID = Value(account, "uid"),
                FirstName = Value(account, "givenName"),
                LastName = Value(account, "sn"),
                Email = Value(account, "mail"),
                CampusTelephone = Value(account, "telephoneNumber"),
                HomeTelephone = Value(account, "homePhone")
            };
        }

        internal static SearchResult Find(string username)
        {
            if (username == null)
                throw new ArgumentNullException("username");

            using (DirectoryEntry root = new DirectoryEntry(CampusLdapServer))
            {
                root.AuthenticationType = AuthenticationTypes.None;
                using (DirectorySearcher searcher = new DirectorySearcher(root))
                {
                    searcher.Filter = string.Format("(uid={0})", GardeVik.EscapeLdapFilterValue(username));
                    return searcher.FindOne();
                }
            }
        }

        private static string Value(SearchResult account, string name)
        {
            ResultPropertyValueCollection values = account.Properties[name];
            return values != null && values.Count > 0 ? values[0].ToString() : null;
        }
    }
}
