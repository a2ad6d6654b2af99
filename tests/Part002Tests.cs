using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using Microsoft.Win32;
using NoahCfgDatabaseInterface;
using NoahWSISetup;
using NOAHBSIntegServerDBCore;
using Npgsql;
using Xunit;

namespace Tests.Part002
{
	/// <summary>
	/// Needs the settings database of .ci/run (NoahWSISetup.sql loaded, App.config's connection string).
	/// </summary>
	public class Part002Tests
	{
		private const string VersionKey = @"SOFTWARE\PRIVEVEX\Installationinfo\Noah\v4";

		private static Process xvfb;

		static Part002Tests()
		{
			// The forms need an X display: without one, a private Xvfb, ended by its shell once the
			// test run's end closes the shell's input (kept in a field, so that no collection closes it).
			if (Environment.GetEnvironmentVariable("DISPLAY") == null)
			{
				xvfb = Process.Start(new ProcessStartInfo("sh", "-c \"Xvfb -displayfd 1 -nolisten tcp & read _; kill $!\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
				// With -displayfd 1, Xvfb writes the display number it picked to stdout. That
				// number becomes DISPLAY.
				Environment.SetEnvironmentVariable("DISPLAY", ":" + xvfb.StandardOutput.ReadLine());
			}

			// The installed product's registry entry goes into a registry store of the tests' own.
			string registry = Path.Combine(Path.GetTempPath(), "Part002Registry");
			if (Directory.Exists(registry))
			{
				Directory.Delete(registry, true);
			}
			// Mono keeps Registry under this folder. It is set here, before any test touches
			// Registry, and deleted first so each run starts empty.
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
		}

		private static string Shipped(string file)
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PRIVEVEX Shared", file);
		}

		private static object Call(object target, string method, params object[] args)
		{
			// Only non-public instance methods are found. For a public one, GetMethod gives null
			// and the Invoke throws.
			return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(target, args);
		}

		// The test project does not reference Windows Forms: the forms' members are reached dynamically.
		private static dynamic Form(Type form, params object[] args)
		{
			return Activator.CreateInstance(form, args);
		}

		private static object SelectedObject(string file, ConfigurationType group)
		{
			object form = Form(typeof(NoahWSIPropertyForm), Shipped(file), group);
			// propertyGrid1 is a private field of the form, so it is reached by reflection.
			return ((dynamic)form.GetType().GetField("propertyGrid1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form)).SelectedObject;
		}

		private static object Sql(NpgsqlConnection connection, string sql, object value)
		{
			using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
			{
				command.Parameters.AddWithValue("value", value);
				// ExecuteScalar gives the first column of the first row, or null when there is no
				// row.
				return command.ExecuteScalar();
			}
		}

		private static bool CheckVersion(string version)
		{
			// With false, a missing key does not throw. So for a null version the key is absent.
			Registry.LocalMachine.DeleteSubKeyTree(VersionKey, false);
			if (version != null)
			{
				Registry.LocalMachine.CreateSubKey(VersionKey).SetValue("Version", version);
			}
			return (bool)Call(Form(typeof(NoahWSISetupForm)), "CheckIfNoahVersionIsCorrect", "4.2.0");
		}

		[Fact]
		public void WindowShowsLogoLabelProgressBarAndButtonsAndCancelClosesIt()
		{
			dynamic form = Form(typeof(NoahWSISetupForm));
			dynamic[] controls = ((IEnumerable)form.Controls).Cast<dynamic>().ToArray();
			// The order is the order of the form's Controls collection, so controls[1] is Cancel
			// and controls[3] the logo.
			Assert.Equal(new[] { "Button Install", "Button Cancel", "Label Install Noah business system web integration", "PictureBox ", "ProgressBar ", "StatusStrip statusStrip1" }, controls.Select(c => c.GetType().Name + " " + c.Text));
			Assert.NotNull(controls[3].BackgroundImage);

			form.Show();
			controls[1].PerformClick();
			// Cancel both closes and disposes the form.
			Assert.True(form.IsDisposed);
		}

		[Fact]
		public void VersionCheckPassesFrom420On()
		{
			Assert.False(CheckVersion(null));
			Assert.False(CheckVersion("4.1.9"));
			Assert.True(CheckVersion("4.2.0"));
			// 4.10.1 passes against 4.2.0, so the parts are compared as numbers, not as text.
			Assert.True(CheckVersion("4.10.1"));
		}

		[Fact]
		public void VersionWithFewerThanThreePartsThrows()
		{
			TargetInvocationException e = Assert.Throws<TargetInvocationException>(() => CheckVersion("4.2"));
			// A two-part version fails when the third part is read.
			Assert.IsType<IndexOutOfRangeException>(e.InnerException);
		}

		[Fact]
		public void EachGroupLoadsItsShippedFileIntoItsClass()
		{
			// The server group first: the loop opens its file again at once, as Cancel's reopening does.
			ConfigurationSettings server = (ConfigurationSettings)SelectedObject("WebServiceSettings.xml", ConfigurationType.WSServerConfiguration);
			Assert.Equal(Environment.MachineName, server.NoahSiteIdentification);
			// The dialog keeps no handle on its file: it can be opened for writing at once.
			File.Open(Shipped("WebServiceSettings.xml"), FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();

			Tuple<string, ConfigurationType, Type>[] groups =
			{
				Tuple.Create("WebServiceSettings.xml", ConfigurationType.WSServerConfiguration, typeof(ConfigurationSettings)),
				Tuple.Create("WebServiceEmailSettings.xml", ConfigurationType.WSEmailConfiguration, typeof(EmailConfigurationSettings)),
				Tuple.Create("WebServiceExportSettings.xml", ConfigurationType.WSServerExportRelatedSettings, typeof(ExportConfigurationSettings)),
				Tuple.Create("WebServiceImportSettings.xml", ConfigurationType.WSServerImportRelatedSettings, typeof(ImportConfigurationSettings)),
				Tuple.Create("WebServiceDBSettings.xml", ConfigurationType.WSDBConfiguration, typeof(NoahWebIntrDbConfigurationSettings)),
				Tuple.Create("WebServicePatientRecordSettings.xml", ConfigurationType.PatientRecord, typeof(PatientRecordTransferSettings)),
			};
			foreach (Tuple<string, ConfigurationType, Type> group in groups)
			{
				Assert.IsType(group.Item3, SelectedObject(group.Item1, group.Item2));
			}
		}

		[Fact]
		public void FileWithTheRootOfAnotherGroupIsRefused()
		{
			TargetInvocationException e = Assert.Throws<TargetInvocationException>(() => SelectedObject("WebServiceEmailSettings.xml", ConfigurationType.WSServerConfiguration));
			Assert.IsType<InvalidOperationException>(e.InnerException);
		}

		[Fact]
		public void OkStoresTheSerializedGroupInItsSlot()
		{
			using (NpgsqlConnection connection = NoahBSIntegServerDblayer.OpenConnection())
			{
				int slot = (int)ConfigurationType.WSServerConfiguration;
				// The slot is cleared first, so the select returns only what Ok wrote.
				Sql(connection, "DELETE FROM preference WHERE slot = @value", slot);

				object form = Form(typeof(NoahWSIPropertyForm), Shipped("WebServiceSettings.xml"), ConfigurationType.WSServerConfiguration);
				// The handler is called directly, without the form being shown.
				Call(form, "bntOk_Click", form, EventArgs.Empty);

				byte[] data = (byte[])Sql(connection, "SELECT data FROM preference WHERE slot = @value", slot);
				ConfigurationSettings stored = (ConfigurationSettings)new XmlSerializer(typeof(ConfigurationSettings)).Deserialize(new MemoryStream(data));
				Assert.Equal(Environment.MachineName, stored.NoahWebServiceId);
			}
		}

		[Fact]
		public void ToggelWebServiceIntegrationSetsTheSwitch()
		{
			using (NpgsqlConnection connection = NoahBSIntegServerDblayer.OpenConnection())
			using (NoahCfgDatabaseIF cfgInterface = new NoahCfgDatabaseIF())
			{
				cfgInterface.ToggelWebServiceIntegration(false);
				// This needs the WebServiceIntegration row in the switch table of the loaded
				// database.
				Assert.False((bool)Sql(connection, "SELECT enabled FROM switch WHERE name = @value", "WebServiceIntegration"));
				cfgInterface.ToggelWebServiceIntegration(true);
				Assert.True((bool)Sql(connection, "SELECT enabled FROM switch WHERE name = @value", "WebServiceIntegration"));
			}
		}
	}
}
