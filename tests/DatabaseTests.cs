/*
 * Integration tests on a real SQLite database. A collection fixture deletes the database files,
 * runs DatabaseUpdater and opens the NHibernate session once for the whole database collection, so
 * its tests share one database and one session and do not run in parallel. Assertions read the
 * file through a separate SQLite connection, so they check what was written rather than what the
 * session cached. A test that alters shared rows puts them back afterwards.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using ProjectBase.NHibernate;
using ProjectBase.Util;
using TransportView.Core.Data;
using TransportView.Core.Domain;
using TransportView.View.Controllers;
using Xunit;

namespace Tests
{
	/// <summary>
	/// The start's database steps on a missing database file: DatabaseUpdater, then the session.
	/// </summary>
	public class DatabaseFixture
	{
		public static readonly string DataFile = Path.Combine(PathHelper.StartupPath, "TransportView.data");

		public DatabaseFixture()
		{
			// The pattern also matches earlier backups, so the first test can expect exactly one.
			foreach (var file in Directory.GetFiles(PathHelper.StartupPath, "TransportView.data*"))
				File.Delete(file);
			DatabaseUpdater.UpdateDatabase();
			NHibernateSessionManager.Init();
		}

		/// <summary>
		/// Reads the database file itself, not the session's cache.
		/// </summary>
		public static object Scalar(string sql, params object[] values)
		{
			using (var connection = new SQLiteConnection("Data Source=" + DataFile))
			using (var command = connection.CreateCommand())
			{
				connection.Open();
				command.CommandText = sql;
				// Values bind in order to @p0, @p1 and so on, as the queries name them.
				for (var i = 0; i < values.Length; i++)
					command.Parameters.AddWithValue("@p" + i, values[i]);
				return command.ExecuteScalar();
			}
		}
	}

	/// <summary>
	/// Every class in the database collection shares one DatabaseFixture, which is created once
	/// before their first test.
	/// </summary>
	[CollectionDefinition("database")]
	public class DatabaseCollection : ICollectionFixture<DatabaseFixture>
	{
	}

	[Collection("database")]
	public class DatabaseTests
	{
		private static long count(string sql, params object[] values)
		{
			// SQLite returns count(*) as a boxed long, so this cast fits count queries only.
			return (long)DatabaseFixture.Scalar(sql, values);
		}

		[Fact]
		public void DatabaseUpdater_OnMissingFile_CreatesSeededVersion2_AfterABackup()
		{
			// Expects the single backup left by the fixture's UpdateDatabase call.
			Assert.Single(Directory.GetFiles(PathHelper.StartupPath, "TransportView.data_*.backup"));
			foreach (var table in new[] { "Client", "Driver", "Truck", "RunPoint", "RunStatus", "ValueAddedTax", "Run" })
				Assert.Equal(1, count("SELECT count(*) FROM sqlite_master WHERE type='table' AND name=@p0", table));
			Assert.Equal("Новый", DatabaseFixture.Scalar("SELECT Name FROM RunStatus WHERE Id=1"));
			Assert.Equal("Обработан", DatabaseFixture.Scalar("SELECT Name FROM RunStatus WHERE Id=2"));
			// LIKE matches the date's text, so the seeded rate of 18 must begin on the first day
			// of 1900.
			Assert.Equal(1, count("SELECT count(*) FROM ValueAddedTax WHERE Value=18 AND BeginDate LIKE '1900-01-01%'"));
			Assert.Equal(2, count("SELECT MAX(Version) FROM MigrationHistory"));
			Assert.False(DatabaseUpdater.IsUpdateRequired());
		}

		[Fact]
		public void DatabaseUpdater_EmptyMigrationHistory_Throws()
		{
			// Empties a table shared by the whole collection; finally puts version 2 back so later
			// tests still see an up-to-date database.
			DatabaseFixture.Scalar("DELETE FROM MigrationHistory");
			try
			{
				// Assert.Throws requires the exact type Exception, not a subclass.
				var exception = Assert.Throws<Exception>(() => DatabaseUpdater.IsUpdateRequired());
				Assert.Contains("MigrationHistory", exception.Message);
			}
			finally
			{
				DatabaseFixture.Scalar("INSERT INTO MigrationHistory (Version) VALUES (2)");
			}
		}

		[Fact]
		public void EntitiesManager_SavesNewEntitiesWithReferences_ThenChangesAndRemovals()
		{
			// The manager loads its lists through the shared session and starts unmodified.
			var model = new EntitiesManager(NHibernateRepositoryFactory.Instance);
			Assert.False(model.IsModified());
			var client = new Client { Name = "ООО Ромашка" };
			var driver = new Driver { LastName = "Иванов", FirstName = "Пётр" };
			var truck = new Truck { LicensePlate = "А123ВС", Make = "КамАЗ", Model = "5490", Load = 20 };
			var departure = new RunPoint { Name = "Москва", DefaultCostPerTon = 100 };
			var destination = new RunPoint { Name = "Тверь", DefaultCostPerTon = 120 };
			model.Clients.Add(client);
			model.Drivers.Add(driver);
			model.Trucks.Add(truck);
			model.RunPoints.Add(departure);
			model.RunPoints.Add(destination);
			// The run refers to entities that are not yet stored; the check after Save expects
			// every foreign key to hold their new Ids.
			var run = new Run
			{
				Date = DateTime.Today, RegistrationDate = DateTime.Today, LoadDescription = "Щебень", LoadTotalWeight = 10,
				CostPerTon = 120, Client = client, Driver = driver, Truck = truck, Departure = departure, Destination = destination,
				Status = model.RunStatuses.Single(rs => rs.Id == (int)RunStatuses.New)
			};
			model.Runs.Add(run);
			Assert.True(model.IsModified());

			model.Save();
			Assert.False(model.IsModified());
			// Ids are assigned on save, so run.Id and the others are read only after Save.
			Assert.Equal(1, count("SELECT count(*) FROM Run WHERE Id=@p0 AND ClientId=@p1 AND DriverId=@p2 AND TruckId=@p3 AND DepartureId=@p4 AND DestinationId=@p5 AND StatusId=1 AND LoadDescription='Щебень'",
				run.Id, client.Id, driver.Id, truck.Id, departure.Id, destination.Id));

			truck.Model = "6520";
			// A property change on a listed, stored entity by itself marks the model modified.
			Assert.True(model.IsModified());
			model.Save();
			Assert.Equal("6520", DatabaseFixture.Scalar("SELECT Model FROM Truck WHERE Id=@p0", truck.Id));

			model.Runs.Remove(run);
			model.Drivers.Remove(driver);
			Assert.True(model.IsModified());
			model.Save();
			Assert.Equal(0, count("SELECT count(*) FROM Run WHERE Id=@p0", run.Id));
			Assert.Equal(0, count("SELECT count(*) FROM Driver WHERE Id=@p0", driver.Id));
			// After Save no removal is left pending.
			Assert.Empty(model.Drivers.RemovePendingEntities);
		}

		[Fact]
		public void EntitiesManager_NewEntityRemovedBeforeSaving_IsDropped()
		{
			var model = new EntitiesManager(NHibernateRepositoryFactory.Instance);
			var client = new Client { Name = "Черновик" };
			model.Clients.Add(client);
			model.Clients.Remove(client);
			// A transient entity is not kept for deletion, because of the IsTransient check in
			// EntitiesContainer.RemoveItem.
			Assert.Empty(model.Clients.RemovePendingEntities);
			model.Save();
			Assert.Equal(0, count("SELECT count(*) FROM Client WHERE Name='Черновик'"));
		}

		[Fact]
		public void EntitiesManager_VatRateEditedThroughBeginEndEdit_IsModifiedAndSaved()
		{
			var model = new EntitiesManager(NHibernateRepositoryFactory.Instance);
			var rate = new ValueAddedTax { BeginDate = new DateTime(2020, 1, 1), Value = 20 };
			model.Vats.Add(rate);
			model.Save();

			// Edits go through BeginEdit and EndEdit, as a grid makes them, and must still mark
			// the model modified.
			rate.BeginEdit();
			rate.Value = 22;
			rate.EndEdit();
			Assert.True(model.IsModified());
			model.Save();
			// SQLite reads the REAL column back as a double, hence 22.0.
			Assert.Equal(22.0, DatabaseFixture.Scalar("SELECT Value FROM ValueAddedTax WHERE Id=@p0", rate.Id));
		}
	}
}
