/*
 * Validates user input: a password passes unless EmptyIfNull gives an empty string, a password
 * pair must also match, and an email must contain non-space characters and pass IsEmailFormat.
 */
using System;
using System.Security;
using Branevan.Extensions;
using sP2PLib;

namespace Branevan
{
	public class DataChecks
	{
		public static bool CheckPassword(string password)
		{
			if (password.EmptyIfNull() == string.Empty)
				return false;

			return true;
		}

		public static bool CheckPassword(string password, string confirmPassword)
		{
			if (!CheckPassword(password))
				return false;

			// The comparison is ordinal and case-sensitive.
			if (password != confirmPassword)
				return false;

			return true;
		}
		
		public static bool CheckEmail(string email)
		{
			if (email.Replace(" ","").Trim() == "")
				return false;

			if (!email.IsEmailFormat())
				return false;

			return true;
		}
	}
}
