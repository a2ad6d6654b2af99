namespace Privevex.Noah.Modules.ProtectedText
{
	internal static class Strings
	{
		/// <summary>A hidden string: the opaque token of the one accessor.</summary>
		internal static string Get(int id)
		{
			return CommonUtil.Translation.MapString(id);
		}
	}
}
