// Stand-in for outside code: the ObvevelLib library is not here. This small replacement holds only
// what 004_NoahDatabaseCommon calls.
namespace ObvevelLib.Miscellaneous
{
	// Singleton<T>.Singleton is the one instance of T.
	public sealed class Singleton<T> : SingletonHolder<T> where T : new()
	{
		private Singleton()
		{
		}
	}
}
