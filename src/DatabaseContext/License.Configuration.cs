/*
 * Maps the License entity: a database-generated Id, the client application type's Name stored as a
 * required ClientApplicationType column, and locks that are deleted along with their license.
 */
namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.DatabaseContext
{
    using System.Data.Entity.ModelConfiguration;
    using Models;

    public class LicenseEntityConfiguration : EntityTypeConfiguration<License>
    {
        public LicenseEntityConfiguration()
        {
            this.Property(t => t.Id)
                .HasDatabaseGeneratedIdentity();

            // The explicit column name replaces Entity Framework's default name for a nested
            // property.
            this.Property(t => t.ClientApplicationType.Name)
                .IsRequired()
                .HasColumnName("ClientApplicationType");

            this.Property(t => t.AccountId)
                .HasColumnOrder(5);

            this.HasMany(s => s.LocksInternal)
                .WithRequired(s => s.License)
                .HasForeignKey(s => s.LicenseId)
                .WillCascadeOnDelete();

            // ExpirationDateTimeOffset is kept out of the table.
            this.Ignore(t => t.ExpirationDateTimeOffset);
        }
    }
}
