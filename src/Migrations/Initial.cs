/*
 * Builds the first schema: Accounts, Licenses and Locks, each keyed by an int identity column.
 * Licenses.AccountId refers to Accounts and Locks.LicenseId to Licenses, both with cascade delete,
 * so removing an account takes its licences and their locks with it where the database enforces
 * foreign keys. Down undoes this in reverse.
 */
namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Initial : DbMigration
    {
        public override void Up()
        {
            // The unique index on Secret lets at most one account hold a given Guid.
            CreateTable(
                "dbo.Accounts",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Secret = c.Guid(nullable: false),
                        Duration = c.Long(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .Index(t => t.Secret, unique: true);
            
            // ExpirationDateTime and Signature are the nullable columns here;
            // ClientApplicationType is required text.
            CreateTable(
                "dbo.Licenses",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        Signature = c.String(maxLength: 4000, storeType: "nvarchar"),
                        AccountId = c.Int(nullable: false),
                        ExpirationDateTime = c.DateTime(),
                        UserLimit = c.Int(nullable: false),
                        ClientApplicationType = c.String(nullable: false, maxLength: 4000, storeType: "nvarchar"),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Accounts", t => t.AccountId, cascadeDelete: true)
                .Index(t => t.AccountId);
            
            // Each lock needs a ClientUserId and a licence; ClientDescription may be null.
            CreateTable(
                "dbo.Locks",
                c => new
                    {
                        Id = c.Int(nullable: false, identity: true),
                        LockDateTime = c.DateTime(nullable: false),
                        ClientUserId = c.String(nullable: false, maxLength: 4000, storeType: "nvarchar"),
                        ClientDescription = c.String(maxLength: 4000, storeType: "nvarchar"),
                        LicenseId = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.Id)
                .ForeignKey("dbo.Licenses", t => t.LicenseId, cascadeDelete: true)
                .Index(t => t.LicenseId);
        }
        
        public override void Down()
        {
            // Foreign keys go first and tables are dropped child before parent, so no table is
            // dropped while a key still refers to it.
            DropForeignKey("dbo.Locks", "LicenseId", "dbo.Licenses");
            DropForeignKey("dbo.Licenses", "AccountId", "dbo.Accounts");
            DropIndex("dbo.Locks", new[] { "LicenseId" });
            DropIndex("dbo.Licenses", new[] { "AccountId" });
            DropIndex("dbo.Accounts", new[] { "Secret" });
            DropTable("dbo.Locks");
            DropTable("dbo.Licenses");
            DropTable("dbo.Accounts");
        }
    }
}
