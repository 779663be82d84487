/*
 * Up creates the external_program table with an identity primary key, an optional name and a
 * required enabled flag. Down drops the whole table.
 */
namespace Step.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ExternalSoftwareMigration : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.external_program",
                c => new
                    {
                        id = c.Int(nullable: false, identity: true),
                        name = c.String(),
                        enabled = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.id);
            
        }
        
        public override void Down()
        {
            // Dropping the table also removes every row stored in it.
            DropTable("dbo.external_program");
        }
    }
}
