/*
 * Up adds an optional email, a required is_local flag and an optional connect_user_id to the user
 * table. Down removes them in reverse order.
 */
namespace Step.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class TaldarenConnectUsers : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.user", "email", c => c.String());
            AddColumn("dbo.user", "is_local", c => c.Boolean(nullable: false));
            AddColumn("dbo.user", "connect_user_id", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.user", "connect_user_id");
            // is_local is the only one of the three columns that is not nullable.
            DropColumn("dbo.user", "is_local");
            DropColumn("dbo.user", "email");
        }
    }
}
