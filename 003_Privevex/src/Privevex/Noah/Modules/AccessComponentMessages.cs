namespace Privevex.Noah.Modules
{
	internal static class AccessComponentMessages
	{
		/// <summary>A hidden string: the opaque token of the one accessor.</summary>
		internal static string GetString(int id)
		{
			return CommonUtil.Translation.MapString(id);
		}
	}
}
