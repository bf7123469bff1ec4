// Stand-in for the platform sign-in services (Facebook, Game Center, Google Play): the local test identity
// their stand-ins sign in with. The settings SIGNIN_TEST_ID (required) and SIGNIN_TEST_NAME (optional,
// else the id) name it; without SIGNIN_TEST_ID every sign-in fails. No sign-in service is called.
using System;

internal static class TestIdentity
{
	public static string Id { get { return Environment.GetEnvironmentVariable("SIGNIN_TEST_ID"); } }

	public static string Name
	{
		get
		{
			string name = Environment.GetEnvironmentVariable("SIGNIN_TEST_NAME");
			return string.IsNullOrEmpty(name) ? Id : name;
		}
	}

	public static bool IsSet { get { return !string.IsNullOrEmpty(Id); } }

	public const string Missing = "SIGNIN_TEST_ID is not set";
}
