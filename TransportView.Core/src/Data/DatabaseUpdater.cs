/*
 * Brings a SQLite database up to the highest target version among the embedded update scripts. The
 * stored version comes from the MigrationHistory table, or is taken as 1 when that table is
 * absent. If it differs, the database file is first copied to a timestamped backup. Scripts then
 * run one step at a time inside a single transaction, which is committed only after the last step.
 * Scripts are found once from the manifest resource names and cached in a static field.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using ProjectBase.Util;
using System.Data.SQLite;

namespace TransportView.Core.Data
{
	public class DatabaseUpdater
	{
		private static SqlScript[] _scripts;
		/// <summary>
		/// Last throws when no embedded resource matches the script pattern.
		/// </summary>
		public static int ApplicationVersion => SqlScripts.Last().To;

		private static SqlScript[] SqlScripts
		{
			get
			{
				if (_scripts == null)
				{
					// A resource named update-v3-to-v4.sql gives From 3 and To 4, and Groups[0],
					// the whole matched text, is kept as the resource name for opening the stream.
					var regex = new Regex(@"TransportView.Core.DatabaseUpdaterScripts.update-v(\d+)-to-v(\d+).sql", RegexOptions.IgnoreCase);
					_scripts = Assembly.GetExecutingAssembly().GetManifestResourceNames()
						.Where(n => regex.IsMatch(n))
						.Select(n =>
						        	{
						        		var match = regex.Match(n);
						        		return new SqlScript(match.Groups[0].Value, int.Parse(match.Groups[1].Value), int.Parse(match.Groups[2].Value));
						        	}).OrderBy(ss => ss.From)
						.ToArray();
				}

				return _scripts;
			}
		}

		private static string ConnectionString => System.Configuration.ConfigurationManager.ConnectionStrings["default"].ConnectionString;

		public static void UpdateDatabase()
		{
			using (var dbCon = new SQLiteConnection(ConnectionString))
			{
				dbCon.Open();
				var version = getDatabaseVersion(dbCon);
				if (version != ApplicationVersion)
				{
					backupDatabase(dbCon);

					using (var transaction = dbCon.BeginTransaction())
					{
						while (version < ApplicationVersion)
						{
							// Single requires exactly one script from version to version+1, so a
							// gap or a duplicate step throws before Commit and the uncommitted
							// transaction leaves no partial upgrade.
							SqlScripts.Single(ss => ss.From == version && ss.To == version + 1).Execute(dbCon, transaction);
							version++;
						}

						transaction.Commit();
					}
				}
			}
		}

		public static bool IsUpdateRequired()
		{
			using (var dbCon = new SQLiteConnection(ConnectionString))
			{
				dbCon.Open();
				var version = getDatabaseVersion(dbCon);

				return version != ApplicationVersion;
			}
		}

		private static void backupDatabase(SQLiteConnection connection)
		{
			var dataSource = new SQLiteConnectionStringBuilder(connection.ConnectionString).DataSource;
			if (dataSource.StartsWith(@"\")) // Database defined as \TransportView.data
				dataSource = dataSource.Substring(1);
			if (!Path.IsPathRooted(dataSource))
				dataSource = Path.Combine(PathHelper.StartupPath, dataSource);
			// Appends the current time as yyyy-MM-dd_HHmmss and .backup to the database path,
			// overwriting any existing file with that name.
			var backupFilename = string.Format("{0}_{1:yyyy-MM-dd_HHmmss}.backup", dataSource, DateTime.Now);
			File.Copy(dataSource, backupFilename, true);
		}

		private static int getDatabaseVersion(SQLiteConnection connection)
		{
			using (var versionCheck = connection.CreateCommand())
			{
				versionCheck.CommandText = "SELECT count(name) FROM sqlite_master WHERE type='table' AND name='MigrationHistory'";
				var migrationHistoryTableCreated = (long) versionCheck.ExecuteScalar() == 1;
				if (!migrationHistoryTableCreated) // if no migration history table created, we has only initial database structure w/o any updates
					return 1;
			}

			using (var versionCheck = connection.CreateCommand())
			{
				versionCheck.CommandText = "SELECT MAX(Version) FROM MigrationHistory";
				var version = versionCheck.ExecuteScalar();
				// MAX over an empty table yields NULL, which arrives as DBNull.
				if (version == DBNull.Value)
					throw new Exception("Invalid database structure. No records was found in `MigrationHistory` table.");
				// SQLite integers come back boxed as long, so the value must be unboxed to long
				// before narrowing to int.
				return (int) (long) version;
			}
		}

		private class SqlScript
		{
			public string Filename { get; private set; }
			public int From { get; private set; }
			public int To { get; private set; }

			public SqlScript(string filename, int from, int to)
			{
				To = to;
				From = from;
				Filename = filename;
			}

			public void Execute(SQLiteConnection connection, SQLiteTransaction transaction)
			{
				using (var command = connection.CreateCommand())
				{
					var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(Filename);
					string script;
					using (var reader = new StreamReader(stream, Encoding.Default))
						script = reader.ReadToEnd();

					command.Transaction = transaction;
					command.CommandText = script;
					command.ExecuteNonQuery();
				}
			}
		}
	}
}
