// Stand-in for the external Noah server: the records of the in-memory server and of its data
// file (read with XmlSerializer). Each record also is the server object a client gets through the
// Privevex.Noah.ClientIF interfaces. Not the real server.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Privevex.Noah.ClientIF
{
	[XmlRoot("NoahServer")]
	public class ServerData
	{
		[XmlAttribute] public int CurrentPatientId;
		[XmlAttribute] public int CurrentUserId;
		[XmlAttribute] public int LanguageId;
		[XmlAttribute] public int RegionId;
		public NoahProperties Properties;
		[XmlElement("Setting")] public List<SettingRecord> Settings = new List<SettingRecord>();
		[XmlElement("DataType")] public List<DataTypeRecord> DataTypes = new List<DataTypeRecord>();
		[XmlElement("Category")] public List<CategoryRecord> Categories = new List<CategoryRecord>();
		[XmlElement("Manufacturer")] public List<ManufacturerRecord> Manufacturers = new List<ManufacturerRecord>();
		[XmlElement("Module")] public List<ModuleRecord> Modules = new List<ModuleRecord>();
		[XmlElement("ActionConverter")] public List<ActionConverterRecord> ActionConverters = new List<ActionConverterRecord>();
		[XmlElement("ModuleAlias")] public List<AliasRecord> Aliases = new List<AliasRecord>();
		[XmlElement("User")] public List<UserRecord> Users = new List<UserRecord>();
		[XmlElement("Patient")] public List<PatientRecord> Patients = new List<PatientRecord>();
		[XmlElement("UnboundAction")] public List<ActionRecord> UnboundActions = new List<ActionRecord>();
		[XmlElement("PatientSetup")] public List<PatientSetup> PatientSetups = new List<PatientSetup>();
		[XmlElement("ManufacturerSetup")] public List<ManufacturerSetupRecord> ManufacturerSetups = new List<ManufacturerSetupRecord>();
		[XmlElement("Identification")] public List<IdentificationRecord> Identifications = new List<IdentificationRecord>();
	}

	/// <summary>A global client setting; the value is handed out as a bool or int when it reads as one.</summary>
	public class SettingRecord
	{
		[XmlAttribute] public string Key;
		[XmlAttribute] public string Value;
	}

	public class DataTypeRecord : IDataType
	{
		[XmlAttribute] public short Code;
		[XmlAttribute] public short Format;
		[XmlAttribute] public short FormatExt;

		public short DataTypeCode(int instanceId) { return Code; }
		public short DataFmtStd(int instanceId) { return Format; }
		public short DataFmtExt(int instanceId) { return FormatExt; }
	}

	/// <summary>A module category; MaxRunning &gt; 0 limits how many of its modules may run at once.</summary>
	public class CategoryRecord : IModuleCategory
	{
		[XmlAttribute("Code")] public short Number;
		[XmlAttribute("Name")] public string Title;
		[XmlAttribute] public int MaxRunning;

		public short Code(int instanceId) { return Number; }
		public string Name(int instanceId) { return Title; }
	}

	public class ManufacturerRecord : IManufacturer
	{
		[XmlAttribute] public int Id;
		[XmlAttribute("Code")] public int Number;
		[XmlAttribute] public string Name;

		public int ID(int instanceId) { return Id; }
		public int Code(int instanceId) { return Number; }
	}

	/// <summary>A registered module; Id is (manufacturer id &lt;&lt; 16) + the manufacturer's module id.</summary>
	public class ModuleRecord : IModule
	{
		[XmlAttribute] public int Id;
		[XmlAttribute("Name")] public string Title;
		[XmlAttribute] public short Category;
		[XmlAttribute("ClassId")] public string Class;
		[XmlAttribute("NoahVersion")] public int Version;
		[XmlAttribute("LauncherArgument")] public string Argument;
		[XmlElement("Protocol")] public int[] ProtocolNumbers;

		public int ID(int instanceId) { return Id; }
		public string Name(int instanceId) { return Title; }
		public string ClassId(int instanceId) { return Class; }
		public short CategoryCode(int instanceId) { return Category; }
		public int[] Protocols(int instanceId) { return (int[])ProtocolNumbers?.Clone() ?? new int[0]; }
		public int NoahVersion(int instanceId) { return Version; }
		public string LauncherArgument(int instanceId) { return Argument; }
	}

	public class ActionConverterRecord : IActionConverter
	{
		[XmlAttribute("DataTypeCode")] public short Type;
		[XmlAttribute("FromFormat")] public short From;
		[XmlAttribute("ToFormat")] public short To;

		public short DataTypeCode(int instanceId) { return Type; }
		public short FromFormat(int instanceId) { return From; }
		public short ToFormat(int instanceId) { return To; }
	}

	public class ManModIdsRecord : IManufacModulIds
	{
		[XmlAttribute] public int ManufacturerId;
		[XmlAttribute] public int ModuleId;

		public int ManufactureID(int instanceId) { return ManufacturerId; }
		public int ManufactureModuleID(int instanceId) { return ModuleId; }
	}

	/// <summary>A module alias: the module it names and the modules it may stand in for.</summary>
	public class AliasRecord : ManModIdsRecord, IModuleAlias
	{
		[XmlElement("CanReplace")] public List<ManModIdsRecord> CanReplace = new List<ManModIdsRecord>();

		public IManufacModulIds ManModIds(int instanceId) { return this; }
		public IEnumerable<IManufacModulIds> CanReplaceManModIds(int instanceId) { return CanReplace.Count == 0 ? null : new List<IManufacModulIds>(CanReplace); }
	}

	public class UserRecord : IUser
	{
		[XmlAttribute] public int Id;
		[XmlAttribute] public string Initials;
		[XmlAttribute] public string Name;

		public int ID(int instanceId) { return Id; }
	}

	public class PatientRecord : IPatient
	{
		[XmlAttribute] public int Id;
		[XmlAttribute] public string FirstName;
		[XmlAttribute] public string LastName;
		[XmlElement("Session")] public List<SessionRecord> Sessions = new List<SessionRecord>();

		public int ID(int instanceId) { return Id; }

		public List<ISession> SessionsIF(int instanceId)
		{
			lock (NoahServerStandIn.Sync)
				return new List<ISession>(Sessions);
		}
	}

	public class SessionRecord : ISession
	{
		[XmlAttribute] public int Id;
		[XmlAttribute("CreateDate")] public DateTime Created;
		[XmlElement("Action")] public List<ActionRecord> Actions = new List<ActionRecord>();

		public int ID(int instanceId) { return Id; }
		public DateTime CreateDate(int instanceId) { return Created; }

		/// <summary>The session's actions that are not removed.</summary>
		public List<IAction> ActionsIF(int instanceId)
		{
			lock (NoahServerStandIn.Sync)
				return Actions.FindAll(a => !a.Removed).ConvertAll<IAction>(a => a);
		}

		public IAction GetAction(int instanceId, int actionId)
		{
			lock (NoahServerStandIn.Sync)
				return Actions.Find(a => a.Id == actionId && !a.Removed);
		}
	}

	/// <summary>An action, bound to a session, or unbound (pending distribution to a module).</summary>
	public class ActionRecord : IAction, IUnBoundAction
	{
		[XmlAttribute] public int Id;
		[XmlAttribute("CreateDate")] public DateTime Created;
		[XmlAttribute("LastModifiedDate")] public DateTime Modified;
		[XmlAttribute("ActionGroup")] public DateTime Group;
		[XmlAttribute] public int ModuleId;
		[XmlAttribute] public int UserId;
		[XmlAttribute("UserInitials")] public string Initials;
		[XmlAttribute("Description")] public string Text;
		[XmlAttribute("DeviceType")] public short Device;
		[XmlAttribute("DataTypeCode")] public short Code;
		[XmlAttribute("DataFmtStd")] public short Format;
		[XmlAttribute("DataFmtExt")] public short FormatExt;
		[XmlAttribute("Hidden")] public bool IsHidden;
		[XmlAttribute] public bool Removed;
		[XmlElement("PublicData")] public byte[] PublicBytes;
		[XmlElement("PrivateData")] public byte[] PrivateBytes;
		[XmlElement("Reference")] public int[] References;

		internal NoahServerStandIn Server;
		internal int SessionId;
		internal bool Unbound;
		/// <summary>Earlier versions, oldest first; null on an archived version itself.</summary>
		internal List<ActionRecord> Archive = new List<ActionRecord>();

		public int ID(int instanceId) { return Id; }
		public DateTime ActionGroup(int instanceId) { return Group; }
		public DateTime CreateDate(int instanceId) { return Created; }
		public DateTime LastModifiedDate(int instanceId) { return Modified; }
		public short DataTypeCode(int instanceId) { return Code; }
		public short DataFmtStd(int instanceId) { return Format; }
		public short DataFmtExt(int instanceId) { return FormatExt; }
		public string Description(int instanceId) { return Text; }
		public short DeviceType(int instanceId) { return Device; }
		public bool Hidden(int instanceId) { return IsHidden; }
		public int ModuleID(int instanceId) { return ModuleId; }
		public byte[] PrivateData(int instanceId) { return (byte[])PrivateBytes?.Clone(); }
		public byte[] PublicData(int instanceId) { return (byte[])PublicBytes?.Clone(); }
		public int[] ReferencedActionIDs(int instanceId) { return (int[])References?.Clone(); }
		public string UserInitials(int instanceId) { return Initials; }
		public bool IsRemoved(int instanceId) { return Removed; }

		public object ConvertData(int instanceId, short toFormat)
		{
			return Server.ConvertPublicData(instanceId, Code, Format, toFormat, PublicBytes);
		}

		public void Retrieve(int instanceId, ref int id, ref DateTime createDate, ref DateTime lastModifiedDate, ref int sessionId, ref int userId,
			ref string userInitials, ref int moduleId, ref string description, ref short deviceType, ref short dataTypeCode,
			ref short dataFmtStd, ref short dataFmtExt, ref bool removed, ref bool hidden, ref DateTime actionGroup)
		{
			sessionId = SessionId;
			Retrieve(instanceId, ref id, ref createDate, ref lastModifiedDate, ref userId, ref userInitials, ref moduleId, ref description,
				ref deviceType, ref dataTypeCode, ref dataFmtStd, ref dataFmtExt, ref removed, ref hidden, ref actionGroup);
		}

		public void Retrieve(int instanceId, ref int id, ref DateTime createDate, ref DateTime lastModifiedDate, ref int userId,
			ref string userInitials, ref int moduleId, ref string description, ref short deviceType, ref short dataTypeCode,
			ref short dataFmtStd, ref short dataFmtExt, ref bool removed, ref bool hidden, ref DateTime actionGroup)
		{
			lock (NoahServerStandIn.Sync)
			{
				id = Id; createDate = Created; lastModifiedDate = Modified; userId = UserId; userInitials = Initials; moduleId = ModuleId;
				description = Text; deviceType = Device; dataTypeCode = Code; dataFmtStd = Format; dataFmtExt = FormatExt;
				removed = Removed; hidden = IsHidden; actionGroup = Group;
			}
		}

		/// <summary>Stores the non-null arguments; the version before is kept in the archive.</summary>
		public void Update(int instanceId, string description, short? deviceType, int? moduleId, byte[] publicData, byte[] privateData,
			int[] referencedActionIds, short? dataTypeCode, short? dataFmtStd, short? dataFmtExt, bool? hidden, DateTime? actionGroup)
		{
			lock (NoahServerStandIn.Sync)
			{
				CheckWritable(instanceId);
				ActionRecord version = (ActionRecord)MemberwiseClone();
				version.Archive = null;
				Archive.Add(version);
				Text = description ?? Text;
				Device = deviceType ?? Device;
				ModuleId = moduleId ?? ModuleId;
				PublicBytes = publicData ?? PublicBytes;
				PrivateBytes = privateData ?? PrivateBytes;
				References = referencedActionIds ?? References;
				Code = dataTypeCode ?? Code;
				Format = dataFmtStd ?? Format;
				FormatExt = dataFmtExt ?? FormatExt;
				IsHidden = hidden ?? IsHidden;
				Group = actionGroup ?? Group;
				Modified = Server.Now;
			}
			Server.Raise(instanceId, Unbound ? NCEventType.UnboundActionUpdateRequest : NCEventType.ACTIONUPDATED, this);
		}

		public void Remove(int instanceId)
		{
			lock (NoahServerStandIn.Sync)
			{
				CheckWritable(instanceId);
				Removed = true;
				Modified = Server.Now;
			}
			Server.Raise(instanceId, Unbound ? NCEventType.UnboundActionRemoveRequest : NCEventType.ACTIONREMOVED, this);
		}

		void CheckWritable(int instanceId)
		{
			Server.CheckClient(instanceId);
			if (Archive == null)
				throw new InvalidOperationException("An archived version of an action cannot be changed.");
			if (Removed)
				throw new InvalidOperationException("The action is removed.");
		}
	}

	public class ManufacturerSetupRecord : IManufacturerSetup
	{
		[XmlAttribute] public int ManufacturerId { get; set; }
		[XmlAttribute] public string Key { get; set; }
		public byte[] Setup { get; set; }
	}

	/// <summary>An external identification a module stored for a patient.</summary>
	public class IdentificationRecord
	{
		[XmlAttribute] public int PatientId;
		[XmlAttribute] public int ModuleId;
		[XmlAttribute] public int ManufacturerCode;
		[XmlAttribute] public string Value;
	}
}
