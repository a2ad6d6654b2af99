// Stand-in for outside code: the ObvevelLib library is not here. This small replacement holds only
// what 004_NoahDatabaseCommon calls.
namespace ObvevelLib.Miscellaneous
{
	// Holds the one instance of T, created on first access. C# does not let Singleton<T> declare a
	// member named Singleton itself, so the member lives here and Singleton<T> inherits it.
	public abstract class SingletonHolder<T> where T : new()
	{
		private static class Nested
		{
			internal static readonly T Value = new T();
		}

		public static T Singleton { get { return Nested.Value; } }
	}
}
