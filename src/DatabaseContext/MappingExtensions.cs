/*
 * Extension methods that shorten two property mappings used by the entity configurations: a unique
 * single-column index and an identity value generated by the database.
 */
namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.DatabaseContext
{
    using System.ComponentModel.DataAnnotations.Schema;
    using System.Data.Entity.Infrastructure.Annotations;
    using System.Data.Entity.ModelConfiguration.Configuration;

    public static class MappingExtensions
    {
        public static PrimitivePropertyConfiguration HasUniqueIndex(this PrimitivePropertyConfiguration configuration)
        {
            // The index is given no name, so Entity Framework derives one from the column.
            return configuration.HasColumnAnnotation("Index", new IndexAnnotation(new IndexAttribute { IsUnique = true }));
        }

        public static PrimitivePropertyConfiguration HasDatabaseGeneratedIdentity(this PrimitivePropertyConfiguration configuration)
        {
            return configuration.HasDatabaseGeneratedOption(DatabaseGeneratedOption.Identity);
        }
    }
}
