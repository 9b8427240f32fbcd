/*
 * Migrations configuration for LicensingDbContext, where only explicit migrations run and Seed
 * adds no data.
 */
namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Migrations
{
    using System.Data.Entity.Migrations;
    using DatabaseContext;

    public sealed class Configuration : DbMigrationsConfiguration<LicensingDbContext>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
            // Migration history rows are matched by this key, so changing it breaks the link to
            // recorded migrations.
            ContextKey = "Zenlelio.WELVIREL.PiWeb.Licensing.Migrations.Configuration";
        }

        protected override void Seed(LicensingDbContext context)
        {

        }
    }
}
