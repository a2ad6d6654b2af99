// Stand-in for the runtime-start hook of the protection runtime, which is not part of this code.
// It does nothing: no check runs, so it never throws and never touches a reader or stream.
namespace ProtectionRuntime
{
	internal static class StartHook
	{
		internal static void Run()
		{
		}
	}
}
