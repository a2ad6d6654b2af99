using Privevex.Noah.Modules;
using Xunit;

namespace Tests.Part003
{
	public class ConnectTests : ModuleApiTest
	{
		[Fact]
		public void RegisteredModuleConnects()
		{
			Assert.Equal(ConnectRes.Ok, Connect());
			Assert.NotNull(Api.CurrentPatient);
		}
	}
}
