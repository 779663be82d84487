/*
 * Up adds a required integer control_word column to performed_maintenance; Down drops it again,
 * losing its values.
 */
namespace Step.Database.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class InitMigrtion : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.performed_maintenance", "control_word", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.performed_maintenance", "control_word");
        }
    }
}
