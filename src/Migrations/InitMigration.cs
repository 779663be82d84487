namespace Step.Database.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class InitMigration : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.alarm_description",
                c => new
                    {
                        id = c.Int(nullable: false),
                        description = c.String(nullable: false, maxLength: 1024),
                    })
                .PrimaryKey(t => t.id);
            
            CreateTable(
                "dbo.alarm_file",
                c => new
                    {
                        id = c.Int(nullable: false, identity: true),
                        file_name = c.String(nullable: false, maxLength: 128),
                        physical_path = c.String(nullable: false, maxLength: 128),
                        user_id = c.Int(nullable: false),
                        machine_id = c.Int(nullable: false),
                        alarm_id = c.Int(nullable: false),
                        size = c.Int(),
                    })
                .PrimaryKey(t => t.id)
                .ForeignKey("dbo.user", t => t.user_id)
                .Index(t => t.user_id);
            
            CreateTable(
                "dbo.user",
                c => new
                    {
                        id = c.Int(nullable: false, identity: true),
                        surname = c.String(nullable: false, maxLength: 128),
                        first_name = c.String(maxLength: 128),
                        email = c.String(maxLength: 128),
                        username = c.String(maxLength: 128),
                        password = c.String(maxLength: 128),
                        phone_number = c.String(maxLength: 128),
                    })
                .PrimaryKey(t => t.id);
            
            CreateTable(
                "dbo.alarm_occurrence",
                c => new
                    {
                        id = c.Int(nullable: false, identity: true),
                        alarm_id = c.Int(nullable: false),
                        alarm_description_id = c.Int(nullable: false),
                        occurrence = c.Int(nullable: false),
                        severity = c.Int(nullable: false),
                        code = c.Int(nullable: false),
                        machine_id = c.Int(nullable: false),
                        session_id = c.Int(nullable: false),
                        created_at = c.DateTime(nullable: false, precision: 0),
                    })
                .PrimaryKey(t => t.id)
                .ForeignKey("dbo.alarm_description", t => t.alarm_description_id)
                .Index(t => t.alarm_description_id);
            
            CreateTable(
                "dbo.alarm_user",
                c => new
                    {
                        user_id = c.Int(nullable: false),
                        alarm_occurence_id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.user_id, t.alarm_occurence_id })
                .ForeignKey("dbo.alarm_occurrence", t => t.alarm_occurence_id)
                .ForeignKey("dbo.user", t => t.user_id)
                .Index(t => t.user_id)
                .Index(t => t.alarm_occurence_id);
            
            CreateTable(
                "dbo.alarm_note",
                c => new
                    {
                        id = c.Int(nullable: false, identity: true),
                        note = c.String(nullable: false, maxLength: 156),
                        machine_id = c.Int(nullable: false),
                        session_id = c.Int(nullable: false),
                        user_id = c.Int(nullable: false),
                        created_at = c.DateTime(nullable: false, precision: 0),
                    })
                .PrimaryKey(t => t.id)
                .ForeignKey("dbo.user", t => t.user_id)
                .Index(t => t.user_id);
            
            CreateTable(
                "dbo.family",
                c => new
                    {
                        id = c.Short(nullable: false),
                        name = c.String(nullable: false, maxLength: 128),
                        diameter = c.Byte(nullable: false),
                        length = c.Byte(nullable: false),
                        s = c.Byte(nullable: false),
                        t1 = c.Byte(nullable: false),
                        t2 = c.Byte(nullable: false),
                        type_id = c.Int(nullable: false),
                        description_cs = c.Byte(nullable: false),
                        description_en = c.Byte(nullable: false),
                        description_nl = c.Byte(nullable: false),
                        description_hu = c.Byte(nullable: false),
                        description_fr = c.Byte(nullable: false),
                        description_it = c.Byte(nullable: false),
                        description_de = c.Byte(nullable: false),
                        description_na = c.Byte(nullable: false),
                        magazine_id = c.Int(nullable: false),
                        material_id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.id);
            
            CreateTable(
                "dbo.tool",
                c => new
                    {
                        id = c.Short(nullable: false, identity: true),
                        family_id = c.Short(nullable: false),
                        shank_id = c.Short(nullable: false),
                        name = c.Short(nullable: false),
                        supervisor = c.Int(nullable: false),
                        magazine = c.Byte(nullable: false),
                        location = c.Short(nullable: false),
                        note = c.Short(),
                        version = c.Short(),
                        length = c.Short(),
                        zoffset = c.Short(),
                    })
                .PrimaryKey(t => t.id)
                .ForeignKey("dbo.family", t => t.family_id)
                .ForeignKey("dbo.shank", t => t.shank_id)
                .Index(t => t.family_id)
                .Index(t => t.shank_id);
            
            CreateTable(
                "dbo.shank",
                c => new
                    {
                        id = c.Short(nullable: false, identity: true),
                        name = c.String(nullable: false, maxLength: 128),
                        magazine_id = c.Byte(nullable: false),
                        position_id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.id)
                .ForeignKey("dbo.magazine_position", t => new { t.magazine_id, t.position_id })
                .Index(t => new { t.magazine_id, t.position_id });
            
            CreateTable(
                "dbo.magazine_position",
                c => new
                    {
                        magazine_id = c.Byte(nullable: false),
                        position_id = c.Int(nullable: false),
                        machine_id = c.Byte(nullable: false),
                        used = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => new { t.magazine_id, t.position_id });
            
            CreateTable(
                "dbo.favorite_user_softkey",
                c => new
                    {
                        user_softkey_id = c.Int(nullable: false),
                        user_id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.user_softkey_id, t.user_id });
            
            CreateTable(
                "dbo.function_access",
                c => new
                    {
                        id = c.Int(nullable: false, identity: true),
                        name = c.String(nullable: false, maxLength: 128),
                        role_id = c.Int(nullable: false),
                        function_id = c.Int(nullable: false),
                        allowed_management_on = c.Boolean(nullable: false),
                        function_group_id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.id);
            
            CreateTable(
                "dbo.machine",
                c => new
                    {
                        id = c.Int(nullable: false, identity: true),
                        name = c.String(nullable: false, maxLength: 128),
                        address = c.String(nullable: false, maxLength: 128),
                    })
                .PrimaryKey(t => t.id);
            
            CreateTable(
                "dbo.machine_user",
                c => new
                    {
                        id = c.Int(nullable: false, identity: true),
                        machine_id = c.Int(nullable: false),
                        user_id = c.Int(nullable: false),
                        role_id = c.Int(nullable: false),
                        @default = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.id)
                .ForeignKey("dbo.machine", t => t.machine_id)
                .ForeignKey("dbo.role", t => t.role_id)
                .ForeignKey("dbo.user", t => t.user_id)
                .Index(t => new { t.machine_id, t.user_id }, unique: true, name: "unique_machine_user")
                .Index(t => t.role_id);
            
            CreateTable(
                "dbo.role",
                c => new
                    {
                        id = c.Int(nullable: false, identity: true),
                        name = c.String(nullable: false, maxLength: 128),
                        order_by = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.id);
            
            CreateTable(
                "dbo.maintenance_file",
                c => new
                    {
                        id = c.Int(nullable: false, identity: true),
                        maintenance_id = c.Int(nullable: false),
                        file_name = c.String(nullable: false, maxLength: 128),
                        physical_path = c.String(nullable: false, maxLength: 128),
                        user_id = c.Int(nullable: false),
                        size = c.Int(),
                    })
                .PrimaryKey(t => t.id)
                .ForeignKey("dbo.maintenance", t => t.maintenance_id)
                .ForeignKey("dbo.user", t => t.user_id)
                .Index(t => t.maintenance_id)
                .Index(t => t.user_id);
            
            CreateTable(
                "dbo.maintenance",
                c => new
                    {
                        id = c.Int(nullable: false, identity: true),
                        plant_id = c.Int(nullable: false),
                        maintainance_time = c.Double(),
                        created_at = c.DateTime(nullable: false, precision: 0),
                        manufacturer_id = c.Int(nullable: false),
                        supplier_id = c.Int(nullable: false),
                        description = c.String(maxLength: 128),
                        user_id = c.Int(nullable: false),
                        shift_id = c.Int(nullable: false),
                        maintenance_start = c.DateTime(nullable: false, precision: 0),
                        maintenance_end = c.DateTime(precision: 0),
                        traffic_light = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.id)
                .ForeignKey("dbo.user", t => t.user_id)
                .Index(t => t.user_id);
            
            CreateTable(
                "dbo.maintenance_note",
                c => new
                    {
                        id = c.Int(nullable: false, identity: true),
                        note = c.String(nullable: false, maxLength: 128),
                        maintenance_id = c.Int(nullable: false),
                        user_id = c.Int(nullable: false),
                        created_at = c.DateTime(nullable: false, precision: 0),
                    })
                .PrimaryKey(t => t.id)
                .ForeignKey("dbo.maintenance", t => t.maintenance_id)
                .ForeignKey("dbo.user", t => t.user_id)
                .Index(t => t.maintenance_id)
                .Index(t => t.user_id);
            
            CreateTable(
                "dbo.performed_maintenance",
                c => new
                    {
                        id = c.Int(nullable: false, identity: true),
                        time = c.DateTime(nullable: false, precision: 0),
                        durance = c.Int(nullable: false),
                        maintainers_id = c.Int(nullable: false),
                        maintenance = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.id)
                .ForeignKey("dbo.user", t => t.maintainers_id)
                .ForeignKey("dbo.maintenance", t => t.maintenance)
                .Index(t => t.maintenance)
                .Index(t => t.maintainers_id);
            
            CreateTable(
                "dbo.queue",
                c => new
                    {
                        id = c.Int(nullable: false),
                        process = c.Int(nullable: false),
                        job_id = c.String(nullable: false, maxLength: 128),
                        priority = c.Int(nullable: false),
                        status = c.Int(nullable: false),
                        machine_id = c.Int(nullable: false),
                        tries = c.Int(nullable: false),
                    })
                .PrimaryKey(t => new { t.id, t.process });
            
            CreateTable(
                "dbo.session",
                c => new
                    {
                        id = c.Int(nullable: false, identity: true),
                        machine_user_id = c.Int(nullable: false),
                        session_name = c.String(),
                        created_at = c.DateTime(nullable: false, precision: 0),
                    })
                .PrimaryKey(t => t.id)
                .ForeignKey("dbo.machine_user", t => t.machine_user_id)
                .Index(t => t.machine_user_id);
            
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.session", "machine_user_id", "dbo.machine_user");
            DropForeignKey("dbo.performed_maintenance", "maintenance", "dbo.maintenance");
            DropForeignKey("dbo.performed_maintenance", "maintainers_id", "dbo.user");
            DropForeignKey("dbo.maintenance_note", "user_id", "dbo.user");
            DropForeignKey("dbo.maintenance_note", "maintenance_id", "dbo.maintenance");
            DropForeignKey("dbo.maintenance_file", "user_id", "dbo.user");
            DropForeignKey("dbo.maintenance_file", "maintenance_id", "dbo.maintenance");
            DropForeignKey("dbo.maintenance", "user_id", "dbo.user");
            DropForeignKey("dbo.machine_user", "user_id", "dbo.user");
            DropForeignKey("dbo.machine_user", "role_id", "dbo.role");
            DropForeignKey("dbo.machine_user", "machine_id", "dbo.machine");
            DropForeignKey("dbo.tool", "shank_id", "dbo.shank");
            DropForeignKey("dbo.shank", new[] { "magazine_id", "position_id" }, "dbo.magazine_position");
            DropForeignKey("dbo.tool", "family_id", "dbo.family");
            DropForeignKey("dbo.alarm_note", "user_id", "dbo.user");
            DropForeignKey("dbo.alarm_user", "user_id", "dbo.user");
            DropForeignKey("dbo.alarm_user", "alarm_occurence_id", "dbo.alarm_occurrence");
            DropForeignKey("dbo.alarm_occurrence", "alarm_description_id", "dbo.alarm_description");
            DropForeignKey("dbo.alarm_file", "user_id", "dbo.user");
            DropIndex("dbo.session", new[] { "machine_user_id" });
            DropIndex("dbo.performed_maintenance", new[] { "maintainers_id" });
            DropIndex("dbo.performed_maintenance", new[] { "maintenance" });
            DropIndex("dbo.maintenance_note", new[] { "maintenance_id" });
            DropIndex("dbo.maintenance_note", new[] { "user_id" });
            DropIndex("dbo.maintenance", new[] { "user_id" });
            DropIndex("dbo.maintenance_file", new[] { "user_id" });
            DropIndex("dbo.maintenance_file", new[] { "maintenance_id" });
            DropIndex("dbo.machine_user", new[] { "role_id" });
            DropIndex("dbo.machine_user", "unique_machine_user");
            DropIndex("dbo.shank", new[] { "magazine_id", "position_id" });
            DropIndex("dbo.tool", new[] { "shank_id" });
            DropIndex("dbo.tool", new[] { "family_id" });
            DropIndex("dbo.alarm_note", new[] { "user_id" });
            DropIndex("dbo.alarm_user", new[] { "alarm_occurence_id" });
            DropIndex("dbo.alarm_user", new[] { "user_id" });
            DropIndex("dbo.alarm_occurrence", new[] { "alarm_description_id" });
            DropIndex("dbo.alarm_file", new[] { "user_id" });
            DropTable("dbo.session");
            DropTable("dbo.queue");
            DropTable("dbo.performed_maintenance");
            DropTable("dbo.maintenance_note");
            DropTable("dbo.maintenance");
            DropTable("dbo.maintenance_file");
            DropTable("dbo.role");
            DropTable("dbo.machine_user");
            DropTable("dbo.machine");
            DropTable("dbo.function_access");
            DropTable("dbo.favorite_user_softkey");
            DropTable("dbo.magazine_position");
            DropTable("dbo.shank");
            DropTable("dbo.tool");
            DropTable("dbo.family");
            DropTable("dbo.alarm_note");
            DropTable("dbo.alarm_user");
            DropTable("dbo.alarm_occurrence");
            DropTable("dbo.user");
            DropTable("dbo.alarm_file");
            DropTable("dbo.alarm_description");
        }
    }
}
