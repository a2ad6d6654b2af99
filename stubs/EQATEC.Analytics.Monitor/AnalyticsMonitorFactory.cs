// Stand-in for the outside EQATEC analytics monitor (not served by any registry); the analytics
// service is not rebuilt. Only the members that Privevex.Noah.EQATECLog calls are here.
using System;

namespace EQATEC.Analytics.Monitor {
	public static class AnalyticsMonitorFactory {
		public static IAnalyticsMonitorSettings CreateSettings(string productKey) {
			return new AnalyticsMonitorSettings { ProductKey = productKey };
		}

		public static IStorage CreateStorage(string path, string name) {
			return new FileStorage(path, name);
		}

		public static IAnalyticsMonitor Create(IAnalyticsMonitorSettings settings) {
			return new AnalyticsMonitor(settings);
		}
	}

	public interface IStorage {
		void Append(string line);
	}

	public interface IAnalyticsMonitorSettings {
		IStorage StorageInterface { get; set; }
		Version Version { get; set; }
	}

	class AnalyticsMonitorSettings : IAnalyticsMonitorSettings {
		public string ProductKey { get; set; }
		public IStorage StorageInterface { get; set; }
		public Version Version { get; set; }
	}

	public class MonitorStatus {
		/// <summary>
		/// Given by the analytics service; the stand-in talks to none, so it stays null.
		/// </summary>
		public string CookieId { get; internal set; }
	}

	public interface IAnalyticsMonitor {
		MonitorStatus Status { get; }
		void SetInstallationInfo(string installationId);
		void Start();
		void Stop();
		void TrackFeature(string featureName);
		void TrackFeatureValue(string featureName, long value);
		void TrackFeatureStart(string featureName);
		void TrackFeatureStop(string featureName);
		void TrackException(Exception exception);
		void TrackException(Exception exception, string contextMessage);
		void TrackException(Exception exception, string contextMessage, params object[] args);
	}
}
