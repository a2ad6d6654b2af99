// Stand-in for the classes, delegates and exceptions of the external Noah server
// (Privevex.Noah.ClientIF), written from their callers in 003_Privevex. Connecting reaches the
// in-process NoahServerStandIn (NoahServerStandIn.cs), which must have been started first.
using System;
using System.Diagnostics;

namespace Privevex.Noah.ClientIF
{
	public delegate void NCEventDelegate(INCEventArgs args);

	public delegate void NCEventHandler(object sender, INCEventArgs e);

	/// <summary>Opens and closes a client connection to the server.</summary>
	public class NoahClientConnect
	{
		/// <summary>Connects a client; events come through callback. Returns null when no server runs.</summary>
		public INoahClient Connect(NCEventDelegate callback, NoahAppType appType, IMSCallBack msCallBack, out int instanceId)
		{
			NoahServerStandIn server = NoahServerStandIn.Current;
			if (server == null)
			{
				instanceId = 0;
				return null;
			}
			return server.ConnectClient(callback, msCallBack, out instanceId);
		}

		public void Disconnect(int instanceId)
		{
			NoahServerStandIn server = NoahServerStandIn.Current;
			if (server != null)
				server.DisconnectClient(instanceId);
		}
	}

	public static class Common
	{
		/// <summary>The running server, or null when none is started.</summary>
		public static INoah GetNoah()
		{
			return NoahServerStandIn.Current;
		}

		public static object GetNoahProperties()
		{
			NoahServerStandIn server = NoahServerStandIn.Current;
			if (server == null)
				throw new InvalidOperationException("The Noah server is not running.");
			return server.Properties;
		}
	}

	public class NoahProperties
	{
		public FileVersion ServerVersion { get; set; }
		public FileVersion ClientVersion { get; set; }
		public BlobSizes DatabaseBlobs { get; set; }
		public bool? ModulesCanSetPatient { get; set; }

		public class FileVersion
		{
			public int FileMajorPart { get; set; }
			public int FileMinorPart { get; set; }
			public int FileBuildPart { get; set; }
			public int FilePrivatePart { get; set; }
			public string PatchVersion { get; set; }
		}

		public class BlobSizes
		{
			public int? PublicDataSize { get; set; }
			public int? PrivateDataSize { get; set; }
			public int? UserSetupSize { get; set; }
			public int? ClientSetupSize { get; set; }
			public int? ManufacturerSetupSize { get; set; }
		}
	}

	/// <summary>One module's setup stored for one patient.</summary>
	[Serializable]
	public class PatientSetup : IPatientSetup
	{
		public int ID { get; set; }
		public DateTime CreateDate { get; set; }
		public int PatientId { get; set; }
		public int ModuleId { get; set; }
		public byte[] Setup { get; set; }
	}

	/// <summary>Thrown when the Noah server object is not available.</summary>
	public class NullRefException : Exception
	{
		public NullRefException(string message) : base(message) { }
	}

	/// <summary>Thrown when the Noah server does not run.</summary>
	public class NoahDeadException : Exception
	{
		public NoahDeadException(string message) : base(message) { }
	}
}
