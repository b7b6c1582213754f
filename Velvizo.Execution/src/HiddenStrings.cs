/// <summary>
/// The obfuscator's string table. Its texts are hidden: each lookup returns only a marker naming
/// the number asked for.
/// </summary>
internal static class MYcw9uffxdYPAXmUtn
{
	public static string pyM1eVFCveMv9BuGJ6(int id) => "#" + id;
}

namespace Velvizo.Execution
{
	/// <summary>
	/// Hidden-string lookups. Their texts are not known; each returns a marker naming the number.
	/// </summary>
	internal static class EncryptedStrings
	{
		public static string Get(int id) => "#" + id;
	}

	internal static class Tooltips
	{
		public static string GetText(int id) => "#" + id;
	}

	internal static class Translator
	{
		public static string GetText(int id) => "#" + id;
	}

	internal static class Tci
	{
		public const string tci03500_WEB_EMAIL_SEND = "#3500";
	}
}
