// Stand-in for outside code: the ObvevelLib library and the client host it connects to are not
// here. This small replacement holds only what 004_NoahDatabaseCommon calls.
namespace ObvevelLib
{
	// The signed-in client's data; the host sets the company id (0 until it does).
	public class ClientCore
	{
		public int Client_CompanyID { get; set; }
	}
}
