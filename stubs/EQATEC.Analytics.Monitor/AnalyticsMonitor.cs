// Stand-in for the outside EQATEC analytics monitor: instead of sending to the analytics service,
// it appends what would have been sent (start, stop, features, values, exceptions) to its storage.
using System;

namespace EQATEC.Analytics.Monitor {
	class AnalyticsMonitor : IAnalyticsMonitor {
		readonly IAnalyticsMonitorSettings Settings;
		string InstallationId;
		bool Started;

		public AnalyticsMonitor(IAnalyticsMonitorSettings settings) {
			Settings = settings;
		}

		public MonitorStatus Status { get; } = new MonitorStatus();

		public void SetInstallationInfo(string installationId) {
			InstallationId = installationId;
		}

		public void Start() {
			Started = true;
			Write("Start", string.Format("product {0}, version {1}, installation {2}, OS {3}, CLR {4}", ((AnalyticsMonitorSettings) Settings).ProductKey, Settings.Version, InstallationId, Environment.OSVersion, Environment.Version));
		}

		public void Stop() {
			if ( Started ) Write("Stop", "");
			Started = false;
		}

		public void TrackFeature(string featureName) { Write("Feature", featureName); }

		public void TrackFeatureValue(string featureName, long value) { Write("FeatureValue", featureName + " = " + value); }

		public void TrackFeatureStart(string featureName) { Write("FeatureStart", featureName); }

		public void TrackFeatureStop(string featureName) { Write("FeatureStop", featureName); }

		public void TrackException(Exception exception) { TrackException(exception, null); }

		public void TrackException(Exception exception, string contextMessage, params object[] args) {
			string context = contextMessage == null ? "" : " (" + (args == null || args.Length == 0 ? contextMessage : string.Format(contextMessage, args)) + ")";
			Write("Exception", exception.GetType().FullName + ": " + exception.Message + context);
		}

		public void TrackException(Exception exception, string contextMessage) { TrackException(exception, contextMessage, null); }

		void Write(string kind, string text) {
			Settings.StorageInterface.Append(string.Format("{0:yyyy-MM-dd HH:mm:ss}\t{1}\t{2}\t{3}", DateTime.Now, InstallationId, kind, text));
		}
	}
}
