namespace Privevex.Noah.Modules
{
	public sealed partial class Actions
	{
		/// <summary>
		/// The actions of one session.
		/// </summary>
		internal Actions(Session parent)
			: base(parent)
		{
			moduleName = "Actions";
			remotingHostName = "Session.Actions";

			if (Log.IsDebugEnabled)
			{
				Log.Debug(moduleName + ": enter - Actions( Session parent )");
				Log.Debug(remotingHostName + ": exit - Actions( Session parent )");
			}
		}

		/// <summary>
		/// Adds an already-built action locally, without contacting the server (AddLocal).
		/// </summary>
		internal void AddAction(Action action)
		{
			AddLocal(action);
		}
	}
}
