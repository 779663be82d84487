// Part of the stand-in for the MySQL Entity Framework 6 provider (see MySqlEFConfiguration.cs):
// writes the MySQL statements of the migration operations.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Migrations.Model;
using System.Data.Entity.Migrations.Sql;
using System.Data.Entity.SqlServer;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace MySql.Data.Entity
{
    /// <summary>
    /// Turns Entity Framework migration operations into MySQL statement text. Generate first moves
    /// every foreign key addition to the end. It then removes each index or primary key drop that a
    /// matching create or add in the same batch would undo. Each remaining operation maps to one
    /// statement, except a history operation, which gives one statement per command tree with its
    /// parameters written in as literals by Inline. Table drops a leading dbo. prefix, Name
    /// shortens names over 64 characters with a hash suffix, and Column and StoreType write each
    /// column's type, nullability and default. An operation or column type with no case throws
    /// NotSupportedException.
    /// </summary>
    public class MySqlMigrationSqlGenerator : MigrationSqlGenerator
    {
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            // A migration may name a table in a foreign key before it creates it, so the keys
            // come after everything else.
            var operations = migrationOperations.Where(o => !(o is AddForeignKeyOperation))
                .Concat(migrationOperations.OfType<AddForeignKeyOperation>()).ToList();
            // An index dropped and made again the same around a column change stays: MySQL
            // keeps the column's indexes through a change, and one that backs a foreign key
            // cannot be dropped.
            foreach (var drop in operations.OfType<DropIndexOperation>().ToList())
                RemoveIfMadeAgain(operations, drop, operations.OfType<CreateIndexOperation>().FirstOrDefault(c => c.Table == drop.Table && c.Name == drop.Name && c.Columns.SequenceEqual(drop.Columns)));
            // So does a primary key: an AUTO_INCREMENT column must stay a key.
            foreach (var drop in operations.OfType<DropPrimaryKeyOperation>().ToList())
                RemoveIfMadeAgain(operations, drop, operations.OfType<AddPrimaryKeyOperation>().FirstOrDefault(a => a.Table == drop.Table && a.Columns.SequenceEqual(drop.Columns)));
            return operations.SelectMany(Generate).Select(sql => new MigrationStatement { Sql = sql }).ToList();
        }

        private static void RemoveIfMadeAgain(List<MigrationOperation> operations, MigrationOperation drop, MigrationOperation create)
        {
            if (create != null)
            {
                operations.Remove(drop);
                operations.Remove(create);
            }
        }

        private IEnumerable<string> Generate(MigrationOperation operation)
        {
            switch (operation)
            {
                case CreateTableOperation create:
                    var parts = create.Columns.Select(Column).ToList();
                    if (create.PrimaryKey != null)
                        parts.Add("PRIMARY KEY (" + Columns(create.PrimaryKey.Columns) + ")");
                    yield return "CREATE TABLE " + Table(create.Name) + " (" + string.Join(", ", parts) + ") ENGINE=InnoDB";
                    break;
                case DropTableOperation drop:
                    yield return "DROP TABLE " + Table(drop.Name);
                    break;
                case RenameTableOperation rename:
                    yield return "RENAME TABLE " + Table(rename.Name) + " TO " + Table(rename.NewName);
                    break;
                case AddColumnOperation add:
                    yield return "ALTER TABLE " + Table(add.Table) + " ADD COLUMN IF NOT EXISTS " + Column(add.Column);
                    break;
                case AlterColumnOperation alter:
                    yield return "ALTER TABLE " + Table(alter.Table) + " MODIFY " + Column(alter.Column);
                    break;
                case DropColumnOperation drop:
                    yield return "ALTER TABLE " + Table(drop.Table) + " DROP COLUMN " + TSql.Quote(drop.Name);
                    break;
                case RenameColumnOperation rename:
                    yield return "ALTER TABLE " + Table(rename.Table) + " RENAME COLUMN " + TSql.Quote(rename.Name) + " TO " + TSql.Quote(rename.NewName);
                    break;
                case AddPrimaryKeyOperation add:
                    yield return "ALTER TABLE " + Table(add.Table) + " ADD PRIMARY KEY (" + Columns(add.Columns) + ")";
                    break;
                case DropPrimaryKeyOperation drop:
                    yield return "ALTER TABLE " + Table(drop.Table) + " DROP PRIMARY KEY";
                    break;
                case AddForeignKeyOperation add:
                    yield return "ALTER TABLE " + Table(add.DependentTable) + " ADD CONSTRAINT " + Name(add.Name)
                        + " FOREIGN KEY (" + Columns(add.DependentColumns) + ") REFERENCES " + Table(add.PrincipalTable)
                        + " (" + Columns(add.PrincipalColumns) + ")" + (add.CascadeDelete ? " ON DELETE CASCADE" : "");
                    break;
                case DropForeignKeyOperation drop:
                    yield return "ALTER TABLE " + Table(drop.DependentTable) + " DROP FOREIGN KEY " + Name(drop.Name);
                    break;
                case CreateIndexOperation create:
                    yield return "CREATE " + (create.IsUnique ? "UNIQUE " : "") + "INDEX " + Name(create.Name)
                        + " ON " + Table(create.Table) + " (" + Columns(create.Columns) + ")";
                    break;
                case DropIndexOperation drop:
                    yield return "ALTER TABLE " + Table(drop.Table) + " DROP INDEX " + Name(drop.Name);
                    break;
                case RenameIndexOperation rename:
                    yield return "ALTER TABLE " + Table(rename.Table) + " RENAME INDEX " + Name(rename.Name) + " TO " + Name(rename.NewName);
                    break;
                case HistoryOperation history:
                    foreach (var tree in history.CommandTrees)
                        yield return Inline(MySqlProviderServices.CreateCommand(SqlProviderServices.Instance.GetProviderManifest(MySqlProviderServices.ManifestToken), tree));
                    break;
                case SqlOperation sql:
                    yield return sql.Sql;
                    break;
                default:
                    throw new NotSupportedException("Migration operation " + operation.GetType().Name);
            }
        }

        private static string Table(string name)
        {
            return TSql.Quote(name.StartsWith("dbo.", StringComparison.Ordinal) ? name.Substring(4) : name);
        }

        /// <summary>
        /// A key or index name; one longer than MySQL's 64 characters is cut and ends with a hash
        /// of the whole, so that it stays the same for each use.
        /// </summary>
        private static string Name(string name)
        {
            if (name.Length <= 64)
                return TSql.Quote(name);
            using (var md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(name));
                return TSql.Quote(name.Substring(0, 55) + "_" + BitConverter.ToString(hash, 0, 4).Replace("-", ""));
            }
        }

        private static string Columns(IEnumerable<string> names)
        {
            return string.Join(", ", names.Select(TSql.Quote));
        }

        private static string Column(ColumnModel column)
        {
            string sql = TSql.Quote(column.Name) + " " + StoreType(column) + (column.IsNullable == false ? " NOT NULL" : " NULL");
            if (column.IsIdentity)
                sql += " AUTO_INCREMENT";
            else if (column.DefaultValueSql != null)
                sql += " DEFAULT " + column.DefaultValueSql;
            else if (column.DefaultValue != null)
                sql += " DEFAULT " + Literal(column.DefaultValue);
            return sql;
        }

        private static string StoreType(ColumnModel column)
        {
            switch (column.Type)
            {
                case PrimitiveTypeKind.Boolean: return "tinyint(1)";
                case PrimitiveTypeKind.Byte: return "tinyint unsigned";
                case PrimitiveTypeKind.SByte: return "tinyint";
                case PrimitiveTypeKind.Int16: return "smallint";
                case PrimitiveTypeKind.Int32: return "int";
                case PrimitiveTypeKind.Int64: return "bigint";
                case PrimitiveTypeKind.Single: return "float";
                case PrimitiveTypeKind.Double: return "double";
                case PrimitiveTypeKind.Decimal: return "decimal(" + (column.Precision ?? 18) + "," + (column.Scale ?? 2) + ")";
                case PrimitiveTypeKind.DateTime: return "datetime";
                case PrimitiveTypeKind.Time: return "time";
                case PrimitiveTypeKind.Guid: return "char(36)";
                case PrimitiveTypeKind.Binary:
                    return column.MaxLength != null && column.MaxLength <= 8000 ? "varbinary(" + column.MaxLength + ")" : "longblob";
                case PrimitiveTypeKind.String:
                    return column.MaxLength != null && column.MaxLength <= 8000 ? "varchar(" + column.MaxLength + ")" : "longtext";
                default:
                    throw new NotSupportedException("Column type " + column.Type);
            }
        }

        /// <summary>
        /// The statement with its parameters written in as literals, since a migration runs plain
        /// SQL text.
        /// </summary>
        private static string Inline(DbCommand command)
        {
            string sql = command.CommandText;
            foreach (DbParameter parameter in command.Parameters.Cast<DbParameter>().OrderByDescending(p => p.ParameterName.Length))
            {
                string name = parameter.ParameterName.StartsWith("@") ? parameter.ParameterName : "@" + parameter.ParameterName;
                sql = Regex.Replace(sql, Regex.Escape(name) + @"\b", Literal(parameter.Value).Replace("$", "$$"));
            }
            return sql;
        }

        private static string Literal(object value)
        {
            switch (value)
            {
                case null:
                case DBNull _:
                    return "NULL";
                case string text:
                    return TSql.Literal(text);
                case byte[] bytes:
                    return bytes.Length == 0 ? "''" : "0x" + BitConverter.ToString(bytes).Replace("-", "");
                case bool flag:
                    return flag ? "1" : "0";
                case DateTime date:
                    return "'" + date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture) + "'";
                case IFormattable number:
                    return number.ToString(null, CultureInfo.InvariantCulture);
                default:
                    return TSql.Literal(value.ToString());
            }
        }
    }
}
