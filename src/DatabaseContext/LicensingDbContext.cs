/*
 * Entity Framework context for accounts, licenses and locks. OnModelCreating registers the three
 * entity configurations, names every table Licensing_ plus the pluralized type name, and maps
 * string properties to nvarchar. Before each save, both save overrides remove any tracked license
 * whose Account is null and any tracked lock whose License is null. Such entities are deleted
 * rather than saved without the parent their required foreign key needs.
 */
namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.DatabaseContext
{
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Design.PluralizationServices;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.ModelConfiguration.Conventions;
    using System.Globalization;
    using System.Linq;
    using System.Threading.Tasks;
    using Models;

    public class LicensingDbContext : DbContext
    {
        public virtual DbSet<Account> Accounts { get; set; }
        public virtual DbSet<License> Licenses { get; set; }
        public virtual DbSet<Lock> LockStates { get; set; }

        /// <summary>
        /// Resolves the database through the name Licenses.
        /// </summary>
        public LicensingDbContext()
            : base("Licenses")
        {
        }

        /// <summary>
        /// Uses a connection from the caller, and false means the context does not dispose that
        /// connection.
        /// </summary>
        public LicensingDbContext(DbConnection connection)
            : base(connection, false)
        {
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            ConfigureTablePrefix("Licensing_", modelBuilder);

            modelBuilder.Configurations.Add(new AccountEntityConfiguration());
            modelBuilder.Configurations.Add(new LicenseEntityConfiguration());
            modelBuilder.Configurations.Add(new LockStateEntityConfiguration());

            modelBuilder.Properties<string>().Configure(
                config =>
                {
                    config.HasColumnType("nvarchar");
                });
        }

        private static void ConfigureTablePrefix(string prefix, DbModelBuilder modelBuilder)
        {
            var serv = PluralizationService.CreateService(new CultureInfo("en-us"));
            // For example, entity Lock maps to Licensing_Locks, which matches the names set by the
            // AddTablePrefix migration.
            modelBuilder.Types().Configure(entity => entity.ToTable(prefix + serv.Pluralize(entity.ClrType.Name)));
            modelBuilder.Conventions.Remove<PluralizingTableNameConvention>();
        }

        public override int SaveChanges()
        {
            CleanupOrphans();
            return base.SaveChanges();
        }

        public override Task<int> SaveChangesAsync()
        {
            CleanupOrphans();
            return base.SaveChangesAsync();
        }

        private void CleanupOrphans()
        {
            // ToList builds the list before RemoveRange changes the tracker, so the tracker's
            // entries are not modified while they are being enumerated.
            var orphanedLicenses = this.ChangeTracker.Entries<License>().Select(x => x.Entity).Where(x => x.Account == null).ToList();
            this.Licenses.RemoveRange(orphanedLicenses);
            // Runs after the licenses are removed, so it checks locks independently of that
            // removal.
            var orphanedLockStates = this.ChangeTracker.Entries<Lock>().Select(x => x.Entity).Where(x => x.License == null).ToList();
            this.LockStates.RemoveRange(orphanedLockStates);
        }
    }
}
