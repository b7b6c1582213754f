namespace Velvizo.Database.Impact
{
	/// <summary>
	/// Hidden strings of the impact steps: each text is given only as a marker naming its number.
	/// </summary>
	internal static class Unwraped
	{
		internal static string Tx(int number)
		{
			return "#" + number.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
