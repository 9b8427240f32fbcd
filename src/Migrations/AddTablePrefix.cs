/*
 * Moves the three tables to the Licensing_-prefixed names that LicensingDbContext maps. Down
 * undoes each rename in reverse order.
 */
namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddTablePrefix : DbMigration
    {
        public override void Up()
        {
            RenameTable("dbo.Accounts", "Licensing_Accounts");
            RenameTable("dbo.Licenses", "Licensing_Licenses");
            RenameTable("dbo.Locks", "Licensing_Locks");
        }
        
        public override void Down()
        {
            RenameTable("dbo.Licensing_Locks", "Locks");
            RenameTable("dbo.Licensing_Licenses", "Licenses");
            RenameTable("dbo.Licensing_Accounts", "Accounts");
        }
    }
}
