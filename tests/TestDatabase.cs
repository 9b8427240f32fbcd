/*
 * Supplies each database test with its own SQLite file, a migration configuration aimed at that
 * file, and a LicensingDbContext over it. The static constructor runs once before any member is
 * used and registers SqliteConfiguration as the Entity Framework configuration. Migrated combines
 * NewFile, Migrations and DbMigrator to return a file already at the current schema.
 */
namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Tests
{
    using System;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.Migrations;
    using System.Data.SQLite;
    using System.IO;
    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.DatabaseContext;
    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Migrations;
    using Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Stubs;

    /// <summary>
    /// SQLite files for the database tests, through the stand-in in stubs/.
    /// </summary>
    internal static class TestDatabase
    {
        static TestDatabase()
        {
            DbConfiguration.SetConfiguration(new SqliteConfiguration());
        }

        public static string NewFile()
        {
            // A new Guid in each name keeps tests from sharing a file.
            return Path.Combine(Path.GetTempPath(), "licensing-" + Guid.NewGuid() + ".db");
        }

        public static Configuration Migrations(string file)
        {
            // Setting TargetDatabase with the provider name points the migrator at this file
            // rather than a configured connection.
            return new Configuration { TargetDatabase = new DbConnectionInfo(SqliteConfiguration.ConnectionString(file), SqliteConfiguration.ProviderName) };
        }

        public static string Migrated()
        {
            string file = NewFile();
            new DbMigrator(Migrations(file)).Update();
            return file;
        }

        public static LicensingDbContext Context(string file)
        {
            return new LicensingDbContext(new SQLiteConnection(SqliteConfiguration.ConnectionString(file)));
        }
    }
}
