/*
 * Maps the Account entity for Entity Framework: a database-generated key stored in the Id column,
 * a unique index on ExternalId, and licenses that are deleted along with their account.
 */
namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.DatabaseContext
{
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.ModelConfiguration;
    using Models;

    public class AccountEntityConfiguration : EntityTypeConfiguration<Account>
    {
        public AccountEntityConfiguration()
        {
            this.HasKey(t => t.InternalId);
            this.Property(t => t.InternalId).HasDatabaseGeneratedIdentity().HasColumnName("Id");
            this.Property(t => t.ExternalId).HasUniqueIndex();
            // LockDuration gets no column, and only its tick count is persisted, in the Duration
            // column.
            this.Ignore(t => t.LockDuration);
            this.Property(t => t.LockDurationTicks).HasColumnName("Duration");
            this.HasMany(s => s.LicensesInternal)
                .WithRequired(s => s.Account)
                .HasForeignKey(s => s.AccountId)
                .WillCascadeOnDelete();
        }
    }
}
