using System;
using System.IO;
using Privevex.Noah.ClientIF;
using Privevex.Noah.Modules;
using Xunit;

namespace Tests.Part003
{
	// ModuleAPI keeps one connection per process, so the module API tests run one at a time.
	[CollectionDefinition("ModuleAPI", DisableParallelization = true)]
	public class ModuleApiCollection { }

	// Each test starts the server stand-in from the sample data and makes a new ModuleAPI; the
	// module disconnects and the server stops after the test.
	[Collection("ModuleAPI")]
	public abstract class ModuleApiTest : IDisposable
	{
		protected const int FittingModule = 65537;
		protected readonly NoahServerStandIn Server;
		protected readonly ModuleAPI Api;

		protected ModuleApiTest()
		{
			Server = NoahServerStandIn.Start(Path.Combine(Path.GetDirectoryName(typeof(ModuleApiTest).Assembly.Location), "SampleData.xml"));
			Api = new ModuleAPI();
		}

		protected ConnectRes Connect(int moduleId = FittingModule)
		{
			return Api.Connect(moduleId, new Callback(), false, false);
		}

		public void Dispose()
		{
			Api.Dispose();
			NoahServerStandIn.Stop();
		}

		protected sealed class Callback : ICallbackHandler { }
	}
}
