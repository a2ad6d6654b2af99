namespace FENRATEC
{
	internal static class OCAICIGOGOHMFCJCPPGEHCMIACJIEDCJJIBM
	{
		/// <summary>The process-wide session (the one every context accessor returns).</summary>
		internal static NoahClientSession GOBFBGPEHAJMJPKAKNILOBCDGFMAMBOPDMFG()
		{
			return Privevex.Noah.Modules.ModuleContextProvider.GetCurrent();
		}
	}
}
