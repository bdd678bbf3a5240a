/*
 * Exception for broken business policies, plus helpers that throw it with a message formatted
 * under the invariant culture.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;

namespace Privodex.ZALRODEX.AssetMan.Logic
{
	[Serializable]
	public class PolicyViolationException : Exception
	{
		public PolicyViolationException()
		{}

		public PolicyViolationException(string message)
			: base(message)
		{}

		public PolicyViolationException(string message, Exception inner)
			: base(message, inner)
		{}

		protected PolicyViolationException(
			SerializationInfo info,
			StreamingContext context)
			: base(info, context)
		{ }

		internal static void ThrowIf(bool condition, User user, string message, params object[] args)
		{
			// A user holding the OverridePolicy privilege skips the check whatever the condition
			// is; a null user never gets this exemption.
			if (user != null && user.HasSystemPrivilege(SystemPrivileges.OverridePolicy)) { return; }
			if (condition) { throw new PolicyViolationException(string.Format(CultureInfo.InvariantCulture, message, args)); }
		}

		internal static void ThrowUnless(bool condition, User user, string message, params object[] args)
		{
			// Same as ThrowIf with the condition inverted, so the override rule applies here too.
			ThrowIf(!condition, user, message, args);
		}
	}
}
