namespace CommonUtil
{
	internal static class Translation
	{
		/// <summary>A hidden string: the opaque token of the one accessor.</summary>
		internal static string MapString(int id)
		{
			return OLEBDAOHIOFJKFHFAOIKHCOOBLDAJGHOKPEM.DIFHNHCNBFGPFPFFJMFHEIAGNMJFEAKCKLGF.GLNHMJFBLNOHICAMEBKHBONINMAAMNECGLNC(id);
		}
	}
}
