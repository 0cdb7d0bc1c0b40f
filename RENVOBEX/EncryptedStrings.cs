/// <summary>
/// Holds a root label and five input-parameter names as public static string fields; none are
/// readonly, so any code can reassign them.
/// </summary>
internal static class EncryptedStrings
{
	public static string RootLabel = "for-input-parameters";

	/// <summary>
	/// All members are static, so instances built by the empty constructor carry no data.
	/// </summary>
	public sealed class Names
	{
		public Names()
		{
		}

		public static string FirstLabel = "startDate";
		public static string SecondLabel = "endDate";
		public static string ThirdLabel = "searchStr";
		public static string FourthLabel = "center";
		public static string FifthLabel = "circle";
	}

}
