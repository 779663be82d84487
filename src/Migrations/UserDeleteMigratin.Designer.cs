namespace Step.Database.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class UserDeleteMigratin : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(UserDeleteMigratin));
        
        string IMigrationMetadata.Id
        {
            get { return "201904041054202_UserDeleteMigratin"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
