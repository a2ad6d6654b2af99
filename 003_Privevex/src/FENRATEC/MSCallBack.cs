namespace FENRATEC
{
	/// <summary>
	/// Hands the module's callback handler to the server as the connection's callback object. The
	/// server's callback interface declares no member that this code calls, so nothing is forwarded.
	/// </summary>
	internal class MSCallBack : Privevex.Noah.ClientIF.IMSCallBack
	{
		readonly Privevex.Noah.Modules.ICallbackHandler handler;

		internal MSCallBack(Privevex.Noah.Modules.ICallbackHandler handler)
		{
			this.handler = handler;
		}
	}
}
