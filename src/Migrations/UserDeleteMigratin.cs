/*
 * Up adds a required boolean deleted column to the user table; Down drops it along with its
 * values.
 */
namespace Step.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class UserDeleteMigratin : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.user", "deleted", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.user", "deleted");
        }
    }
}
