using System.Configuration;
using Npgsql;

namespace NOAHBSIntegServerDBCore
{
	/// <summary>
	/// Database layer of the web-integration settings, kept in PostgreSQL (schema: NoahWSISetup.sql).
	/// The connection string is the one named NoahBSIntegServer in this program's App.config.
	/// </summary>
	public static class NoahBSIntegServerDblayer
	{
		private const string ConnectionStringName = "NoahBSIntegServer";

		/// <summary>
		/// Reads the configuration file beside this assembly, so that a program that only references
		/// it (the tests) uses the same connection string.
		/// </summary>
		public static NpgsqlConnection OpenConnection()
		{
			Configuration configuration = ConfigurationManager.OpenExeConfiguration(typeof(NoahBSIntegServerDblayer).Assembly.Location);
			NpgsqlConnection connection = new NpgsqlConnection(configuration.ConnectionStrings.ConnectionStrings[ConnectionStringName].ConnectionString);
			connection.Open();
			return connection;
		}

		/// <summary>
		/// Stores the data in the preference slot numbered key, replacing what the slot held.
		/// </summary>
		public static void PutPreference(int key, byte[] data)
		{
			using (NpgsqlConnection connection = OpenConnection())
			using (NpgsqlCommand command = new NpgsqlCommand("INSERT INTO preference (slot, data) VALUES (@slot, @data) ON CONFLICT (slot) DO UPDATE SET data = EXCLUDED.data", connection))
			{
				command.Parameters.AddWithValue("slot", key);
				command.Parameters.AddWithValue("data", data);
				command.ExecuteNonQuery();
			}
		}
	}
}
