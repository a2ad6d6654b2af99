namespace Privevex.Noah.Modules
{
	internal static class StringResources
	{
		/// <summary>A hidden string: the opaque token of the one accessor.</summary>
		internal static string Get(int id)
		{
			return CommonUtil.Translation.MapString(id);
		}
	}
}
