// Stand-in for SQL Server's migration SQL generator: EF6 ships none for SQLite. It writes SQLite
// for what the project's migrations and EF's history table need and refuses anything else.
namespace Zenlelio.WELVIREL.PiWeb.FloatingLicensing.Stubs
{
    using System;
    using System.Collections.Generic;
    using System.Data.Entity.Core.Common.CommandTrees;
    using System.Data.Entity.Core.Metadata.Edm;
    using System.Data.Entity.Migrations.Model;
    using System.Data.Entity.Migrations.Sql;
    using System.Globalization;
    using System.Linq;

    public class SqliteMigrationSqlGenerator : MigrationSqlGenerator
    {
        public override IEnumerable<MigrationStatement> Generate(IEnumerable<MigrationOperation> migrationOperations, string providerManifestToken)
        {
            List<MigrationOperation> operations = migrationOperations.ToList();
            // SQLite can't add a foreign key to an existing table, so those of a table created
            // in the same batch go into its CREATE TABLE.
            List<AddForeignKeyOperation> foreignKeys = operations.OfType<AddForeignKeyOperation>().ToList();
            var createdTables = new HashSet<string>(operations.OfType<CreateTableOperation>().Select(t => Name(t.Name)));

            // A foreign key on a table not created in this batch is kept and reaches the default
            // case below, which throws; SQL Server's generator writes it as ALTER TABLE ADD
            // CONSTRAINT.
            return operations
                .Where(o => !(o is AddForeignKeyOperation fk && createdTables.Contains(Name(fk.DependentTable))))
                .SelectMany(o => o is HistoryOperation history ? history.CommandTrees.Select(Sql) : new[] { Sql(o, foreignKeys) })
                .Select(sql => new MigrationStatement { Sql = sql })
                .ToList();
        }

        private static string Sql(MigrationOperation operation, List<AddForeignKeyOperation> foreignKeys)
        {
            switch (operation)
            {
                case CreateTableOperation table:
                    var definitions = table.Columns.Select(c => Column(c, table.PrimaryKey)).ToList();
                    if (!table.Columns.Any(c => IsIdentityKey(c, table.PrimaryKey)))
                    {
                        definitions.Add($"PRIMARY KEY ({Names(table.PrimaryKey.Columns)})");
                    }

                    definitions.AddRange(foreignKeys.Where(fk => Name(fk.DependentTable) == Name(table.Name)).Select(fk =>
                        $"FOREIGN KEY ({Names(fk.DependentColumns)}) REFERENCES {Quote(Name(fk.PrincipalTable))} ({Names(fk.PrincipalColumns)})"
                        + (fk.CascadeDelete ? " ON DELETE CASCADE" : string.Empty)));
                    return $"CREATE TABLE {Quote(Name(table.Name))} ({string.Join(", ", definitions)})";
                case CreateIndexOperation index:
                    return $"CREATE {(index.IsUnique ? "UNIQUE " : string.Empty)}INDEX {Quote(index.Name)} ON {Quote(Name(index.Table))} ({Names(index.Columns)})";
                case DropIndexOperation index:
                    return $"DROP INDEX {Quote(index.Name)}";
                case AddColumnOperation add:
                    // SQLite adds a NOT NULL column to an existing table only with a default.
                    string value = add.Column.IsNullable == false ? $" DEFAULT {Literal(add.Column.DefaultValue ?? add.Column.ClrDefaultValue)}" : string.Empty;
                    return $"ALTER TABLE {Quote(Name(add.Table))} ADD COLUMN {Column(add.Column, null)}{value}";
                case DropColumnOperation drop:
                    return $"ALTER TABLE {Quote(Name(drop.Table))} DROP COLUMN {Quote(drop.Name)}";
                case RenameTableOperation rename:
                    return $"ALTER TABLE {Quote(Name(rename.Name))} RENAME TO {Quote(Name(rename.NewName))}";
                // SQL Server's generator runs the statement as written; this stub removes every
                // "dbo." in it, inside string literals too.
                case SqlOperation sql:
                    // A migration's own statement, with its table names as Name gives them.
                    return sql.Sql.Replace("dbo.", string.Empty);
                // DropForeignKeyOperation and DropTableOperation, which Initial.Down emits, end
                // here and throw, where SQL Server's generator writes SQL for them.
                default:
                    throw new NotSupportedException($"{operation.GetType().Name} is not supported by the SQLite stand-in.");
            }
        }

        /// <summary>
        /// EF's statements carry no parameters, so the history rows' values go in as literals.
        /// </summary>
        private static string Sql(DbModificationCommandTree commandTree)
        {
            var entitySet = (EntitySet)((DbScanExpression)commandTree.Target.Expression).Target;
            string table = Quote(entitySet.Table ?? entitySet.Name);
            switch (commandTree)
            {
                case DbInsertCommandTree insert:
                    List<DbSetClause> clauses = insert.SetClauses.Cast<DbSetClause>().ToList();
                    string columns = string.Join(", ", clauses.Select(c => Quote(((DbPropertyExpression)c.Property).Property.Name)));
                    string values = string.Join(", ", clauses.Select(c => Literal(((DbConstantExpression)c.Value).Value)));
                    return $"INSERT INTO {table} ({columns}) VALUES ({values})";
                case DbDeleteCommandTree delete:
                    return $"DELETE FROM {table} WHERE {Sql(delete.Predicate)}";
                default:
                    throw new NotSupportedException($"{commandTree.GetType().Name} is not supported by the SQLite stand-in.");
            }
        }

        /// <summary>
        /// The history rows' keys, as EF's delete compares them.
        /// </summary>
        private static string Sql(DbExpression expression)
        {
            switch (expression)
            {
                case DbAndExpression and:
                    return $"{Sql(and.Left)} AND {Sql(and.Right)}";
                case DbComparisonExpression equals when equals.ExpressionKind == DbExpressionKind.Equals:
                    return $"{Sql(equals.Left)} = {Sql(equals.Right)}";
                case DbPropertyExpression property:
                    return Quote(property.Property.Name);
                case DbConstantExpression constant:
                    return Literal(constant.Value);
                default:
                    throw new NotSupportedException($"{expression.GetType().Name} is not supported by the SQLite stand-in.");
            }
        }

        private static bool IsIdentityKey(ColumnModel column, PrimaryKeyOperation primaryKey)
        {
            return column.IsIdentity && primaryKey != null && primaryKey.Columns.SequenceEqual(new[] { column.Name });
        }

        private static string Column(ColumnModel column, PrimaryKeyOperation primaryKey)
        {
            if (IsIdentityKey(column, primaryKey))
            {
                // SQL Server's generator writes an identity key as int IDENTITY; SQLite gets
                // INTEGER PRIMARY KEY AUTOINCREMENT instead.
                return $"{Quote(column.Name)} INTEGER PRIMARY KEY AUTOINCREMENT";
            }

            return $"{Quote(column.Name)} {StoreType(column.Type)}" + (column.IsNullable == false ? " NOT NULL" : string.Empty);
        }

        private static string StoreType(PrimitiveTypeKind type)
        {
            switch (type)
            {
                case PrimitiveTypeKind.Int32: return "int";
                case PrimitiveTypeKind.Int64: return "bigint";
                case PrimitiveTypeKind.Guid: return "uniqueidentifier";
                case PrimitiveTypeKind.String: return "nvarchar";
                case PrimitiveTypeKind.DateTime: return "datetime";
                case PrimitiveTypeKind.Binary: return "blob";
                default: throw new NotSupportedException($"Columns of type {type} are not supported by the SQLite stand-in.");
            }
        }

        private static string Literal(object value)
        {
            switch (value)
            {
                case string text: return "'" + text.Replace("'", "''") + "'";
                case byte[] bytes: return "X'" + string.Concat(bytes.Select(b => b.ToString("X2"))) + "'";
                case Guid guid: return Literal(guid.ToByteArray());
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        /// <summary>
        /// SQLite has no schemas: the "dbo." part of a name is dropped.
        /// </summary>
        private static string Name(string name)
        {
            return name.StartsWith("dbo.", StringComparison.Ordinal) ? name.Substring(4) : name;
        }

        private static string Names(IEnumerable<string> names)
        {
            return string.Join(", ", names.Select(Quote));
        }

        private static string Quote(string name)
        {
            return "\"" + name + "\"";
        }
    }
}
