// Stand-in for outside code: the ObvevelLib library and the client host it connects to are not
// here. This small replacement holds only what 004_NoahDatabaseCommon calls.
namespace ObvevelLib
{
	// The client's connection to the host; Core carries the signed-in client's data.
	public class FiveTier
	{
		private readonly ClientCore m_Core = new ClientCore();

		public ClientCore Core { get { return m_Core; } }
	}
}
