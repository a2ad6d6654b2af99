// Stand-in for the interface of the external Noah server (Privevex.Noah.ClientIF), which is not
// part of this repository. Written from its callers in 003_Privevex: only the members they call,
// with the signatures their calls imply. The first int argument of every member is the client
// instance id that NoahClientConnect.Connect hands out.
using System;
using System.Collections.Generic;

namespace Privevex.Noah.ClientIF
{
	/// <summary>An object kept by the server; IAction, ISession, IUnBoundAction, IPatient and IUser share its id.</summary>
	public interface IBaseObject
	{
		int ID(int instanceId);
	}

	/// <summary>Event raised by the server and handed to the module's NCEventDelegate.</summary>
	public interface INCEventArgs
	{
		NCEventType EventType { get; }
		int ActionId { get; }
		int[] ActionIds { get; }
		int SessionId { get; }
		int ModuleId { get; }
		int ManufacturerID { get; }
	}

	/// <summary>The callback object a module client gives at connect (adapted from the module's ICallbackHandler).</summary>
	public interface IMSCallBack
	{
	}

	public interface IPatient : IBaseObject
	{
		List<ISession> SessionsIF(int instanceId);
	}

	public interface IUser : IBaseObject
	{
	}

	public interface ISession : IBaseObject
	{
		DateTime CreateDate(int instanceId);
		List<IAction> ActionsIF(int instanceId);
		IAction GetAction(int instanceId, int actionId);
	}

	public interface IAction : IBaseObject
	{
		void Retrieve(int instanceId, ref int id, ref DateTime createDate, ref DateTime lastModifiedDate, ref int sessionId, ref int userId,
			ref string userInitials, ref int moduleId, ref string description, ref short deviceType, ref short dataTypeCode,
			ref short dataFmtStd, ref short dataFmtExt, ref bool removed, ref bool hidden, ref DateTime actionGroup);
		void Update(int instanceId, string description, short? deviceType, int? moduleId, byte[] publicData, byte[] privateData,
			int[] referencedActionIds, short? dataTypeCode, short? dataFmtStd, short? dataFmtExt, bool? hidden, DateTime? actionGroup);
		DateTime ActionGroup(int instanceId);
		DateTime CreateDate(int instanceId);
		DateTime LastModifiedDate(int instanceId);
		short DataTypeCode(int instanceId);
		short DataFmtStd(int instanceId);
		short DataFmtExt(int instanceId);
		string Description(int instanceId);
		short DeviceType(int instanceId);
		bool Hidden(int instanceId);
		int ModuleID(int instanceId);
		byte[] PrivateData(int instanceId);
		byte[] PublicData(int instanceId);
		int[] ReferencedActionIDs(int instanceId);
		string UserInitials(int instanceId);
		object ConvertData(int instanceId, short toFormat);
		void Remove(int instanceId);
		bool IsRemoved(int instanceId);
	}

	public interface IUnBoundAction : IBaseObject
	{
		void Retrieve(int instanceId, ref int id, ref DateTime createDate, ref DateTime lastModifiedDate, ref int userId,
			ref string userInitials, ref int moduleId, ref string description, ref short deviceType, ref short dataTypeCode,
			ref short dataFmtStd, ref short dataFmtExt, ref bool removed, ref bool hidden, ref DateTime actionGroup);
		void Update(int instanceId, string description, short? deviceType, int? moduleId, byte[] publicData, byte[] privateData,
			int[] referencedActionIds, short? dataTypeCode, short? dataFmtStd, short? dataFmtExt, bool? hidden, DateTime? actionGroup);
		DateTime ActionGroup(int instanceId);
		DateTime CreateDate(int instanceId);
		DateTime LastModifiedDate(int instanceId);
		short DataTypeCode(int instanceId);
		short DataFmtStd(int instanceId);
		short DataFmtExt(int instanceId);
		string Description(int instanceId);
		short DeviceType(int instanceId);
		bool Hidden(int instanceId);
		int ModuleID(int instanceId);
		byte[] PrivateData(int instanceId);
		byte[] PublicData(int instanceId);
		int[] ReferencedActionIDs(int instanceId);
		string UserInitials(int instanceId);
		void Remove(int instanceId);
		bool IsRemoved(int instanceId);
	}

	/// <summary>A manufacturer id and that manufacturer's module id; a module's key is (ManufactureID &lt;&lt; 16) + ManufactureModuleID.</summary>
	public interface IManufacModulIds
	{
		int ManufactureID(int instanceId);
		int ManufactureModuleID(int instanceId);
	}

	public interface IModuleAlias
	{
		IManufacModulIds ManModIds(int instanceId);
		IEnumerable<IManufacModulIds> CanReplaceManModIds(int instanceId);
	}

	/// <summary>A data type the server has registered: a code with its standard and extended format.</summary>
	public interface IDataType
	{
		short DataTypeCode(int instanceId);
		short DataFmtStd(int instanceId);
		short DataFmtExt(int instanceId);
	}

	/// <summary>A manufacturer; its ID is the upper 16 bits of its modules' ids.</summary>
	public interface IManufacturer : IBaseObject
	{
		int Code(int instanceId);
	}

	public interface IModuleCategory
	{
		short Code(int instanceId);
		string Name(int instanceId);
	}

	/// <summary>A registered module; its ID is (manufacturer id &lt;&lt; 16) + the manufacturer's module id.</summary>
	public interface IModule : IBaseObject
	{
		string Name(int instanceId);
		/// <summary>For a NOAH5 module, its executable path.</summary>
		string ClassId(int instanceId);
		short CategoryCode(int instanceId);
		int[] Protocols(int instanceId);
		/// <summary>3, 4 or 5.</summary>
		int NoahVersion(int instanceId);
		string LauncherArgument(int instanceId);
	}

	/// <summary>A registered conversion of one data type's public data between two formats.</summary>
	public interface IActionConverter
	{
		short DataTypeCode(int instanceId);
		short FromFormat(int instanceId);
		short ToFormat(int instanceId);
	}

	public interface IPatientSetup
	{
	}

	public interface IManufacturerSetup
	{
		int ManufacturerId { get; }
		string Key { get; }
		byte[] Setup { get; }
	}

	public interface ISettings
	{
		List<IModuleAlias> GetModuleAliases(int instanceId);
	}

	/// <summary>The client object of one connection: patients, actions, unbound actions, setups and settings.</summary>
	public interface IClientCore
	{
		NCRCode ConnectModule(int instanceId, int moduleId, bool connectAsPrintHandler, bool switchPatientWithoutDisconnect, out object launchData, out int userKey);
		void RemoveUser(int instanceId, int userKey);
		bool IsAlive(int instanceId);

		object CurrentPatient(int instanceId);
		object CurrentUser(int instanceId);
		int LanguageId(int instanceId);
		int RegionId(int instanceId);
		DateTime NoahServerTime(int instanceId);
		object GetGlobalClientSettings(int instanceId, string key);
		List<IDataType> GetDataTypes(int instanceId);
		List<IManufacturer> GetManufacturers(int instanceId);
		List<IModuleCategory> GetModuleCategories(int instanceId);
		List<IModule> GetModules(int instanceId);
		List<IActionConverter> GetActionConverters(int instanceId);

		bool AddAction(int instanceId, string description, short deviceType, short dataFmtStd, short dataFmtExt, int moduleId, short dataTypeCode,
			byte[] publicData, byte[] privateData, int[] referencedActionIds, bool hidden, DateTime actionGroup, out int actionId, out int sessionId);
		bool AddActions(int instanceId, string[] descriptions, short[] deviceTypes, short[] dataFmtStds, short[] dataFmtExts, int[] moduleIds, short[] dataTypeCodes,
			byte[][] publicDatas, byte[][] privateDatas, int[][] referencedActionIds, bool[] hidden, DateTime[] actionGroups, ref int[] actionIds, ref int sessionId);
		IEnumerable<IAction> GetActionCollection(int instanceId, short[] dataTypeCodes);
		int GetArchivedActionsCount(int instanceId, int actionId, bool unbound);
		List<IAction> GetArchivedActions(int instanceId, int actionId);
		List<IUnBoundAction> GetArchivedUnBoundActions(int instanceId, int actionId);
		object ConvertPublicData(int instanceId, short dataTypeCode, short fromFormat, short toFormat, byte[] data);
		bool ValidateXMLAudiogramFormat(int instanceId, byte[] data, ref string errorText);
		bool ValidateXMLFormatAction(int instanceId, byte[] data, short dataTypeCode, short dataFmtStd, ref string errorText);

		List<IUnBoundAction> GetUnBoundActions(int instanceId);
		IUnBoundAction GetUnBoundAction(int instanceId, int actionId);
		void AddUnBoundAction(int instanceId, string description, short deviceType, short dataFmtStd, short dataFmtExt, int moduleId, short dataTypeCode,
			byte[] publicData, byte[] privateData, int[] referencedActionIds, bool hidden, DateTime actionGroup, out int actionId);

		void UpdateModuleContext(int moduleId, int patientId, int manufacturerCode, string identification);
		void DeleteModuleContext(int moduleId, int patientId, int manufacturerCode, string identification);
		bool SetPatientIDByInfo(int moduleId, int[] patientInfo, out int patientId);
		bool GetPatientIDsByInfo(int moduleId, object patientInfo, out int[] patientIds);
		void GetPatientFromIdentification(int moduleId, string patientInfo, int manufacturerCode, out int[] patientIds);
		bool StartNoahGUI(int moduleId);

		object GetPatientsSetup(int instanceId, int patientId, int moduleId, bool companyModules);
		object GetPatientSetupForCompanyModules(int instanceId, int moduleId, bool companyModules);
		object GetManufacturerSetupKeys(int instanceId, int manufacturerId);
		object GetManufacturerSetup(int instanceId, int manufacturerId, string[] keys);
		object CreateManufacturerSetup(int instanceId, int manufacturerId, string key, byte[] setup);
		void PutManufacturerSetup(int instanceId, IManufacturerSetup[] setups);
	}

	/// <summary>What NoahClientConnect.Connect returns: the client core with the settings of the same connection.</summary>
	public interface INoahClient : IClientCore, ISettings
	{
	}

	/// <summary>The running Noah server as a whole (reachable before any module connects).</summary>
	public interface INoah
	{
		event NCEventHandler NCEvent;
		bool IsNoahAlive(int processId);
		void DisconnectModule(int processId, int moduleId);
	}
}
