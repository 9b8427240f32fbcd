namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Rename_Secret_To_ExternalId : DbMigration
    {
        public override void Up()
        {
            // The unique index on Secret must go before its column can be dropped.
            DropIndex("dbo.Accounts", new[] { "Secret" });
            // The new column takes each account's value from Secret, so the unique index holds.
            AddColumn("dbo.Accounts", "ExternalId", c => c.Guid(nullable: false));
            Sql("UPDATE dbo.Accounts SET ExternalId = Secret");
            CreateIndex("dbo.Accounts", "ExternalId", unique: true);
            DropColumn("dbo.Accounts", "Secret");
        }
        
        public override void Down()
        {
            // Down restores the Secret column with each account's value from ExternalId.
            AddColumn("dbo.Accounts", "Secret", c => c.Guid(nullable: false));
            Sql("UPDATE dbo.Accounts SET Secret = ExternalId");
            DropIndex("dbo.Accounts", new[] { "ExternalId" });
            DropColumn("dbo.Accounts", "ExternalId");
            CreateIndex("dbo.Accounts", "Secret", unique: true);
        }
    }
}
