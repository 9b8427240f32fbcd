/*
 * Maps the Lock entity with a database-generated Id and required ClientUserId and LicenseId, and
 * keeps LockDateTimeOffset out of the table.
 */
namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.DatabaseContext
{
    using System.Data.Entity.ModelConfiguration;
    using Models;

    public class LockStateEntityConfiguration : EntityTypeConfiguration<Lock>
    {
        public LockStateEntityConfiguration()
        {
            this.Property(t => t.Id).HasDatabaseGeneratedIdentity();
            this.Property(t => t.ClientUserId).IsRequired();
            this.Property(t => t.LicenseId).IsRequired();
            this.Ignore(t => t.LockDateTimeOffset);
        }
    }
}
