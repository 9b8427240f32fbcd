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
            // The new column starts with no values carried over from Secret.
            AddColumn("dbo.Accounts", "ExternalId", c => c.Guid(nullable: false));
            CreateIndex("dbo.Accounts", "ExternalId", unique: true);
            DropColumn("dbo.Accounts", "Secret");
        }
        
        public override void Down()
        {
            // Down restores the Secret column, but not its earlier values.
            AddColumn("dbo.Accounts", "Secret", c => c.Guid(nullable: false));
            DropIndex("dbo.Accounts", new[] { "ExternalId" });
            DropColumn("dbo.Accounts", "ExternalId");
            CreateIndex("dbo.Accounts", "Secret", unique: true);
        }
    }
}
