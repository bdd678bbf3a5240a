using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.DirectoryServices;
using System.Text.RegularExpressions;
using Privodex.Utilities.LDAP;

using Privodex.ZALRODEX.AssetMan.Logic;

namespace Privodex.ZALRODEX.AssetMan.Providers
{
    public class GardeVik : IUserProvider
    {
        // Just for performance, replace these with the real
        // servers if you find problems with this for some reason
        const string SelmenixLdapServer = "LDAP://ldap.campus.example/dc=campus,dc=example";

        // example path: "cn=username,ou=accounts,ou=department,dc=campus,dc=example"
        const string selmenixPath = "cn={0},ou=accounts,ou={1},dc=campus,dc=example";

        public bool Authenticate(string username, string password)
        {
            return Authentication.IsValidLogin(username, password);
        }

        public User CreateNewUser(string username, string password, out string roleHints)
        {
            // validate credentials
            bool isValid = Authenticate(username, password);
            if (!isValid)
                throw new ArgumentException("Login credentials not valid.");

            // get additional details from "search" ldap
            NetIDDetail ldapDetails = Lookup.getDetails(username);

            // start building the corresponding user
            User user = new User();

            // set username
            user.Username = ldapDetails.NetID;

            // try to determine roles
            roleHints = GetHintsForEngineeringUserAsSingleString(user.Username);

            // see if user is an adminastrator
            switch (ldapDetails.NetID)
            {
                case "adminuser1":
                case "adminuser2":
                case "adminuser3":
                case "adminuser4":
                case "adminuser5":
                case "adminuser6":
                    roleHints += " Administrator";
                    break;

                default:
                    break;
            }

            // get user name
            user.GivenName = ldapDetails.FirstName;
            user.Surname = ldapDetails.LastName;

            // get email
            user.Email = ldapDetails.Email;

            // get telephone
            if (ldapDetails.CampusTelephone != null && 
                ldapDetails.CampusTelephone.Length > 0)
            {
                user.Telephone = ldapDetails.CampusTelephone;
            }
            else if (ldapDetails.HomeTelephone != null &&
                     ldapDetails.HomeTelephone.Length > 0)
            {
                user.Telephone = ldapDetails.HomeTelephone;
            }

            // return the new user object
            return user;
        }

        /// <summary>
        /// Try to determine the department an engineer is in by searching the ldap first.
        /// If any of the SELMENIX ou's are found, then that department will be one of the first results.
        /// If not, a hint marking the user as a non-SELMENIX user is returned.
        /// </summary>
        /// <param name="netId"></param>
        /// <returns>Array of hint strings for UI, ex: {"et faculty", "ece faculty"}</returns>
        public static string[] GetHintsForEngineeringUser(string netId)
        {
            // initialize empty list
            List<string> hintsList = new List<string>();

            // gotta have something...
            if (netId == null)
                throw new ArgumentNullException("netId");

            // try to determine which SELMENIX department(s) the user is in
            // based on the ldap
            using (DirectoryEntry root = new DirectoryEntry(SelmenixLdapServer))
            {
                root.AuthenticationType = AuthenticationTypes.None;
                using (DirectorySearcher searcher = new DirectorySearcher(root))
                {
                    searcher.Filter = string.Format("uid={0}", EscapeLdapFilterValue(netId));
                    searcher.SizeLimit = 10;
                    searcher.PropertiesToLoad.Add("cn");
                    searcher.PropertiesToLoad.Add("SELMENIXUserType");

                    // there should only be one result
                    // if there is more than one, then the person belongs to multiple depatments
                    using (SearchResultCollection results = searcher.FindAll())
                    {
                        string userType = null;
                        if (results.Count > 0)
                        {
                            // get the user type
                            userType = results[0].Properties["SELMENIXUserType"][0] as string ?? System.Text.Encoding.ASCII.GetString(
                                  (byte[])results[0].Properties["SELMENIXUserType"][0]);
                            hintsList.Add("et " + userType);

                            // go through the results
                            foreach (SearchResult sr in results)
                            {
                                // regex pulls out the department folder
                                // the rightmost match usually is the correct one, but there may be more than one
                                MatchCollection matches = Regex.Matches(sr.Properties["adspath"][0].ToString(), @"\bou=([^,]+)");

                                foreach (Match match in matches)
                                {
                                    string hint = match.Groups[1].Value + " " + userType;
                                    if ( ! hintsList.Contains(hint) )
                                        hintsList.Add(hint);
                                }
                            }

                        }
                        else
                        {
                            hintsList.Add("nonCAEDMuser");
                        }
                    }


                } // dispose of search
            } // dispose of engineering ldap connection

            return hintsList.ToArray();
        }

        public static string GetHintsForEngineeringUserAsSingleString(string netId)
        {
            return "privodex, " + string.Join(", ", GetHintsForEngineeringUser(netId));
        }

        /// <summary>
        /// Authenticate using the engineering department's LDAP
        /// </summary>
        /// <param name="username">Engineering username credential</param>
        /// <param name="password">Engineering password credential</param>
        /// <returns>true if credentials are valid</returns>
        public static bool AuthenticateSelmenix(string username, string password)
        {
            try
            {
                // find a department the user is in, construct the string
                // then attempt a login

                string selmenixDepartment = GetSomeSelmenixDepartmentFor(username);

                using (DirectoryEntry loginRoot = new DirectoryEntry(
                                                            SelmenixLdapServer, 
                                                            string.Format(selmenixPath, EscapeLdapDnValue(username), selmenixDepartment),
                                                            password,
                                                            AuthenticationTypes.None))
                {
                    // if the login was successfull, then fire a sample query to see if the person
                    // is actually in the department.  The ldap may have lots of users with logins, but
                    // the user needs to be also listed in the department itself.
                    using (DirectorySearcher searcher = new DirectorySearcher(loginRoot))
                    {
                        searcher.Filter = string.Format("(cn={0})", EscapeLdapFilterValue(username));
                        searcher.SizeLimit = 1;
                        searcher.SearchScope = SearchScope.Subtree;

                        // valid only if the search finds the user
                        return (searcher.FindOne() != null);
                    }
                } 
            }
            catch
            {
                return (false); // Nope? Not valid
            }
        }

        /// <summary>
        /// Find most any department in the engineering department's LDAP
        /// </summary>
        /// <param name="username">Engineering username</param>
        /// <returns>A string with a department value like "ece"</returns>
        protected static string GetSomeSelmenixDepartmentFor(string username)
        {
            using (DirectoryEntry root = new DirectoryEntry(SelmenixLdapServer))
            {
                root.AuthenticationType = AuthenticationTypes.None;
                using (DirectorySearcher searcher = new DirectorySearcher(root))
                {
                    searcher.Filter = string.Format("uid={0}", EscapeLdapFilterValue(username));
                    searcher.SizeLimit = 10;
                    searcher.PropertiesToLoad.Add("cn");

                    // there should only be one result
                    // if there is more than one, then the person belongs to multiple depatments
                    using (SearchResultCollection results = searcher.FindAll())
                    {
                        foreach (SearchResult sr in results)
                        {
                            MatchCollection matches = Regex.Matches(sr.Properties["adspath"][0].ToString(), @"\bou=([^,]+)");

                            foreach (Match match in matches)
                            {
                                if (match.Groups[1].Value != "selmenix" && match.Groups[1].Value != "accounts")
                                {
                                    return match.Groups[1].Value;
                                }
                            }
                        }
                    }
                }
            }

            throw new ArgumentOutOfRangeException("username", username, 
                "Unable to find a match in the SELMENIX LDAP.");
        }

        /// <summary>
        /// Escapes a value so it can be placed safely inside an LDAP search filter
        /// </summary>
        /// <param name="value">Raw value</param>
        /// <returns>Escaped value, or an empty string for null</returns>
        internal static string EscapeLdapFilterValue(string value)
        {
            if (value == null)
                return string.Empty;

            StringBuilder escaped = new StringBuilder();
            foreach (char ch in value)
            {
                switch (ch)
                {
                    case '\\':
                        escaped.Append(@"\5c");
                        break;
                    case '*':
                        escaped.Append(@"\2a");
                        break;
                    case '(':
                        escaped.Append(@"\28");
                        break;
                    case ')':
                        escaped.Append(@"\29");
                        break;
                    case '\0':
                        escaped.Append(@"\00");
                        break;
                    default:
                        escaped.Append(ch);
                        break;
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Escapes a value so it can be placed as an attribute value inside a distinguished name
        /// </summary>
        /// <param name="value">Raw value</param>
        /// <returns>Escaped value, or an empty string for null</returns>
        private static string EscapeLdapDnValue(string value)
        {
            if (value == null)
                return string.Empty;

            StringBuilder escaped = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                char ch = value[i];
                switch (ch)
                {
                    case ',':
                    case '+':
                    case '"':
                    case '\\':
                    case '<':
                    case '>':
                    case ';':
                    case '=':
                        escaped.Append('\\').Append(ch);
                        break;
                    case '\0':
                        escaped.Append(@"\00");
                        break;
                    default:
                        if ((i == 0 && (ch == ' ' || ch == '#')) || (i == value.Length - 1 && ch == ' '))
                            escaped.Append('\\');
                        escaped.Append(ch);
                        break;
                }
            }
            return escaped.ToString();
        }
    }
}
