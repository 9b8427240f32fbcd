// Stand-in for System.Data.Entity.Design.PluralizationServices.PluralizationService, which only
// the old .NET Framework ships. It holds the members LicensingDbContext calls and hands on to
// EF6's own EnglishPluralizationService.
namespace System.Data.Entity.Design.PluralizationServices
{
    using System.Data.Entity.Infrastructure.Pluralization;
    using System.Globalization;

    public sealed class PluralizationService
    {
        private readonly IPluralizationService _English = new EnglishPluralizationService();

        private PluralizationService()
        {
        }

        public static PluralizationService CreateService(CultureInfo culture)
        {
            return new PluralizationService();
        }

        public string Pluralize(string word)
        {
            return this._English.Pluralize(word);
        }
    }
}
