namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Tests
{
    using System.Data.Entity.Migrations;
    using System.Data.SQLite;
    using System.Linq;
    using Xunit;
    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Migrations;
    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Stubs;

    /// <summary>
    /// Job 1: DbMigrator with the project's Configuration on an empty SQLite file.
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

            Assert.Empty(migrator.GetPendingMigrations());
            using (var context = TestDatabase.Context(file))
            {
                Assert.True(context.Database.CompatibleWithModel(true));
            }

            using (var connection = new SQLiteConnection(SqliteConfiguration.ConnectionString(file)))
            {
                connection.Open();
                Assert.Equal(
                    new[] { "Licensing_Accounts", "Licensing_Licenses", "Licensing_Locks", "__MigrationHistory" },
                    Query(connection, "SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%' ORDER BY name"));
                Assert.Contains(
                    "CREATE UNIQUE INDEX \"IX_ExternalId\" ON \"Licensing_Accounts\" (\"ExternalId\")",
                    Query(connection, "SELECT sql FROM sqlite_master WHERE type = 'index' AND tbl_name = 'Licensing_Accounts'"));
                var history = new SQLiteCommand("SELECT MigrationId FROM __MigrationHistory WHERE ContextKey = @key ORDER BY MigrationId", connection);
                history.Parameters.AddWithValue("@key", configuration.ContextKey);
                Assert.Equal(
                    new[] { "201705241139470_Initial", "201705241156564_Rename_Secret_To_ExternalId", "201705241204396_AddTablePrefix" },
                    Read(history));
            }
        }

        private static string[] Query(SQLiteConnection connection, string sql)
        {
            return Read(new SQLiteCommand(sql, connection));
        }

        private static string[] Read(SQLiteCommand command)
        {
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                return Enumerable.Range(0, int.MaxValue).TakeWhile(_ => reader.Read()).Select(_ => reader.GetString(0)).ToArray();
            }
        }
    }
}
