using System;
using Npgsql;
using NOAHBSIntegServerDBCore;

namespace NoahCfgDatabaseInterface
{
	/// <summary>
	/// Configuration switches of the installation, kept in the settings database.
	/// </summary>
	public class NoahCfgDatabaseIF : IDisposable
	{
		private const string WebServiceIntegration = "WebServiceIntegration";

		private NpgsqlConnection _Connection = NoahBSIntegServerDblayer.OpenConnection();

		/// <summary>
		/// Sets the web-integration switch on or off.
		/// </summary>
		public void ToggelWebServiceIntegration(bool enable)
		{
			using (NpgsqlCommand command = new NpgsqlCommand("INSERT INTO switch (name, enabled) VALUES (@name, @enabled) ON CONFLICT (name) DO UPDATE SET enabled = EXCLUDED.enabled", _Connection))
			{
				command.Parameters.AddWithValue("name", WebServiceIntegration);
				command.Parameters.AddWithValue("enabled", enable);
				command.ExecuteNonQuery();
			}
		}

		public void Dispose()
		{
			_Connection.Dispose();
		}
	}
}
