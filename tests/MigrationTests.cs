/*
 * Checks that migrating a new SQLite file yields the expected tables, unique index and migration
 * history, and that an account's value moves from Secret to ExternalId and back as migrations go
 * up and down. Each test gets its own file from TestDatabase and drives a DbMigrator over it.
 * Results are read through the EF context and repository, or with raw SQL through Query and Read.
 */
namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Tests
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.SQLite;
    using System.Linq;
    using Xunit;
    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Migrations;
    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Repositories;
    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Stubs;

    /// <summary>
    /// DbMigrator with the project's Configuration on an empty SQLite file.
    /// </summary>
    public class MigrationTests
    {
        [Fact]
        public void Update_BringsAnEmptyDatabaseToTheCurrentSchema()
        {
            string file = TestDatabase.NewFile();
            Configuration configuration = TestDatabase.Migrations(file);
            var migrator = new DbMigrator(configuration);

            migrator.Update();

            // After a full Update no migration of this configuration may remain unapplied.
            Assert.Empty(migrator.GetPendingMigrations());
            using (var context = TestDatabase.Context(file))
            {
                // Passing true makes the check throw rather than return false when the database
                // holds no model metadata.
                Assert.True(context.Database.CompatibleWithModel(true));
            }

            using (var connection = new SQLiteConnection(SqliteConfiguration.ConnectionString(file)))
            {
                connection.Open();
                // Assert.Equal compares in order, so the query sorts by name; the NOT LIKE filter
                // drops SQLite's own bookkeeping tables.
                Assert.Equal(
                    new[] { "Licensing_Accounts", "Licensing_Licenses", "Licensing_Locks", "__MigrationHistory" },
                    Query<string>(connection, "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name"));
                // The index statement must match the text SQLite stored in sqlite_master exactly,
                // quoting included.
                Assert.Contains(
                    "CREATE UNIQUE INDEX \"IX_ExternalId\" ON \"Licensing_Accounts\" (\"ExternalId\")",
                    Query<string>(connection, "SELECT sql FROM sqlite_master WHERE type = 'index' AND tbl_name = 'Licensing_Accounts'"));
                // Filtering on ContextKey keeps only this configuration's rows, and sorting by
                // MigrationId lists them in the order they were applied.
                var history = new SQLiteCommand("SELECT MigrationId FROM __MigrationHistory WHERE ContextKey = @key ORDER BY MigrationId", connection);
                history.Parameters.AddWithValue("@key", configuration.ContextKey);
                Assert.Equal(
                    new[] { "201705241139470_Initial", "201705241156564_Rename_Secret_To_ExternalId", "201705241204396_AddTablePrefix" },
                    Read<string>(history));
            }
        }

        [Fact]
        public void Update_CarriesEachAccountsSecretToExternalIdAndBack()
        {
            string file = TestDatabase.NewFile();
            var migrator = new DbMigrator(TestDatabase.Migrations(file));
            // With a target name, Update stops at that migration, so the table is still Accounts
            // with a Secret column.
            migrator.Update("201705241139470_Initial");
            Guid[] secrets = { Guid.NewGuid(), Guid.NewGuid() };
            using (var connection = new SQLiteConnection(SqliteConfiguration.ConnectionString(file)))
            {
                connection.Open();
                foreach (Guid secret in secrets)
                {
                    var insert = new SQLiteCommand("INSERT INTO Accounts (Secret, Duration) VALUES (@secret, 1)", connection);
                    insert.Parameters.AddWithValue("@secret", secret);
                    insert.ExecuteNonQuery();
                }
            }

            // Applies the remaining migrations over the two rows, including the rename.
            migrator.Update();
            using (var context = TestDatabase.Context(file))
            {
                // The second inserted Guid, fetched through the repository, must come back as
                // ExternalId.
                Assert.Equal(secrets[1], new AccountRepository(context).Get(secrets[1]).ExternalId);
            }

            // Targeting an earlier migration runs the Down steps of every later one.
            migrator.Update("201705241139470_Initial");
            using (var connection = new SQLiteConnection(SqliteConfiguration.ConnectionString(file)))
            {
                connection.Open();
                // Rows were inserted in array order, so ordering by Id lets the whole array be
                // compared.
                Assert.Equal(secrets, Query<Guid>(connection, "SELECT Secret FROM Accounts ORDER BY Id"));
            }
        }

        private static T[] Query<T>(SQLiteConnection connection, string sql)
        {
            return Read<T>(new SQLiteCommand(sql, connection));
        }

        private static T[] Read<T>(SQLiteCommand command)
        {
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                // The range works as an endless counter: TakeWhile advances the reader each step
                // and stops at its end, and ToArray runs before the reader is disposed. Only
                // column 0 is read, and a cast to T that does not fit its stored type throws.
                return Enumerable.Range(0, int.MaxValue).TakeWhile(_ => reader.Read()).Select(_ => (T)reader.GetValue(0)).ToArray();
            }
        }
    }
}
