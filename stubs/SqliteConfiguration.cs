// Stand-in for SQL Server, which this machine has none of: SQLite through System.Data.SQLite.EF6.
// This DbConfiguration registers System.Data.SQLite's factory and provider services and the
// migration SQL generator in SqliteMigrationSqlGenerator.cs. Connection strings for it carry
// "Foreign Keys=True" (the cascades) and "BinaryGUID=True" (one form for a Guid in rows and in
// queries). The tests and the example compile it in; the library does not.
namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Stubs
{
    using System.Data.Entity;
    using System.Data.Entity.Core.Common;
    using System.Data.SQLite;
    using System.Data.SQLite.EF6;

    public class SqliteConfiguration : DbConfiguration
    {
        public const string ProviderName = "System.Data.SQLite";

        public SqliteConfiguration()
        {
            SetProviderFactory(ProviderName, SQLiteFactory.Instance);
            SetProviderServices(ProviderName, (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetMigrationSqlGenerator(ProviderName, () => new SqliteMigrationSqlGenerator());
        }

        /// <summary>
        /// The connection string for a SQLite file, with the settings the schema relies on.
        /// </summary>
        public static string ConnectionString(string file)
        {
            return $"Data Source={file};Foreign Keys=True;BinaryGUID=True";
        }
    }
}
