// Replacement of the vendor's database layer (dorrono.Data: connection, bulk inserter, generic table read) over PostgreSQL (Npgsql).
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Npgsql;
using NpgsqlTypes;
using dorrono.Base;

namespace dorrono.Data
{
    public interface ISQLConnect
    {
        void Connect(string server, string database, string user, string password, bool integratedSecurity);
        string SelectSystemUser();
    }

    public class SQLConnect : ISQLConnect
    {
        public NpgsqlConnection Connection { get; private set; }

        // Host=server (a host name or a Unix socket folder), Database=database; Username/Password unless integratedSecurity,
        // in which case Npgsql logs in as the operating system user without a password.
        public void Connect(string server, string database, string user, string password, bool integratedSecurity)
        {
            NpgsqlConnectionStringBuilder builder = new NpgsqlConnectionStringBuilder();
            builder.Host = server;
            builder.Database = database;
            if (!integratedSecurity)
            {
                builder.Username = user;
                builder.Password = password;
            }

            NpgsqlConnection connection = new NpgsqlConnection(builder.ConnectionString);
            connection.Open();
            Connection = connection;
            dorronoLogging.Log(CoderE.General, SeverityE.Info, string.Format(CultureInfo.InvariantCulture, "SQLConnect.Connect: connected to database {0} on {1}", database, server));
        }

        public string SelectSystemUser()
        {
            using (NpgsqlCommand command = new NpgsqlCommand("SELECT SESSION_USER", DataHelper.GetConnection(this)))
            {
                return command.ExecuteScalar() as string;
            }
        }
    }

    public static class DataHelper
    {
        private static readonly Regex _identifier = new Regex("^[A-Za-z_][A-Za-z0-9_]*(\\.[A-Za-z_][A-Za-z0-9_]*)?$");

        public static NpgsqlConnection GetConnection(ISQLConnect sqlConnect)
        {
            NpgsqlConnection connection = (sqlConnect as SQLConnect)?.Connection;
            if (connection == null)
            {
                throw new InvalidOperationException("No database connection");
            }
            return connection;
        }

        // Table and column names go into the SQL text unquoted, so only plain identifiers are accepted.
        public static string CheckIdentifier(string name)
        {
            if (name == null || !_identifier.IsMatch(name))
            {
                throw new ArgumentException("Not a plain SQL identifier: " + (name ?? "null"));
            }
            return name;
        }
    }

    public enum WhereCondition
    {
        Equal = 0
    }

    public enum WhereType
    {
        And = 0
    }

    public class ParameterTemplate
    {
        public string ID { get; set; }

        public object Value { get; set; }
    }

    public class WhereTemplate : ParameterTemplate
    {
        public WhereCondition condition { get; set; }

        public WhereType type { get; set; }
    }

    // Base of the models that map one table: Read fills the first row's columns into the public properties of the same name.
    public class DorronoDataBase
    {
        private readonly ISQLConnect _sqlConnect;
        private readonly string _tableName;

        protected DorronoDataBase(ISQLConnect sqlConnect, string tableName)
        {
            _sqlConnect = sqlConnect;
            _tableName = tableName;
        }

        public int Read(params WhereTemplate[] where)
        {
            StringBuilder sql = new StringBuilder("SELECT * FROM ").Append(DataHelper.CheckIdentifier(_tableName));
            using (NpgsqlCommand command = new NpgsqlCommand())
            {
                command.Connection = DataHelper.GetConnection(_sqlConnect);
                for (int i = 0; i < (where?.Length ?? 0); i++)
                {
                    string column = DataHelper.CheckIdentifier(where[i].ID);
                    sql.Append(i == 0 ? " WHERE " : " AND ");
                    object value = where[i].Value;
                    if (value == null || value is DBNull)
                    {
                        sql.Append(column).Append(" IS NULL");
                    }
                    else if (value is string)
                    {
                        // a string matches the column's text form, so "173" finds an integer 173
                        sql.AppendFormat(CultureInfo.InvariantCulture, "CAST({0} AS text) = @p{1}", column, i);
                        command.Parameters.AddWithValue("p" + i.ToString(CultureInfo.InvariantCulture), NpgsqlDbType.Text, value);
                    }
                    else
                    {
                        sql.AppendFormat(CultureInfo.InvariantCulture, "{0} = @p{1}", column, i);
                        command.Parameters.AddWithValue("p" + i.ToString(CultureInfo.InvariantCulture), value);
                    }
                }
                command.CommandText = sql.ToString();

                int rows = 0;
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        if (rows == 0)
                        {
                            FillProperties(reader);
                        }
                        rows++;
                    }
                }
                return rows;
            }
        }

        private void FillProperties(IDataRecord record)
        {
            PropertyInfo[] properties = GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance);
            for (int i = 0; i < record.FieldCount; i++)
            {
                string column = record.GetName(i);
                PropertyInfo property = properties.FirstOrDefault(p => p.CanWrite && string.Equals(p.Name, column, StringComparison.OrdinalIgnoreCase));
                if (property == null || record.IsDBNull(i))
                {
                    continue;
                }
                property.SetValue(this, ConvertValue(record.GetValue(i), property.PropertyType));
            }
        }

        private static object ConvertValue(object value, Type targetType)
        {
            Type type = Nullable.GetUnderlyingType(targetType) ?? targetType;
            if (type.IsInstanceOfType(value))
            {
                return value;
            }
            if (type == typeof(string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }

    // Collects rows in a DataTable whose columns carry System.Data.SqlDbType types, then copies them with PostgreSQL's binary COPY.
    public class BulkInserter
    {
        private ISQLConnect _sqlConnect;
        private DataTable _table;
        private DataRow _row;

        public void setSqlConnect(ISQLConnect sqlConnect)
        {
            _sqlConnect = sqlConnect;
        }

        public int BuildDataTable()
        {
            return Run("BuildDataTable", () => _table = new DataTable());
        }

        public int DataTableAddColumn(string columnName, int columnType, int columnDec, bool allowNull)
        {
            return Run("DataTableAddColumn " + columnName, () =>
            {
                DataColumn column = new DataColumn(DataHelper.CheckIdentifier(columnName), GetColumnType((SqlDbType)columnType));
                column.AllowDBNull = allowNull;
                if ((SqlDbType)columnType == SqlDbType.Decimal)
                {
                    column.ExtendedProperties["Dec"] = columnDec;
                }
                _table.Columns.Add(column);
            });
        }

        public int DataTableNewRow()
        {
            return Run("DataTableNewRow", () => _row = _table.NewRow());
        }

        public int DataTableAddRow()
        {
            return Run("DataTableAddRow", () =>
            {
                _table.Rows.Add(_row);
                _row = null;
            });
        }

        public int DataTableFinish()
        {
            return Run("DataTableFinish", () => _table.AcceptChanges());
        }

        public int DataTableFillRowColumnString(string columnName, string columnContent)
        {
            return Fill(columnName, columnContent);
        }

        public int DataTableFillRowColumnInt(string columnName, int columnContent)
        {
            return Fill(columnName, columnContent);
        }

        public int DataTableFillRowColumnDateTime(string columnName, DateTime columnContent)
        {
            return Fill(columnName, columnContent);
        }

        public int DataTableFillRowColumnBool(string columnName, bool columnContent)
        {
            return Fill(columnName, columnContent);
        }

        public int DataTableFillRowColumnDecimal(string columnName, decimal columnContent)
        {
            return Run("DataTableFillRowColumnDecimal " + columnName, () =>
            {
                object dec = _table.Columns[columnName]?.ExtendedProperties["Dec"];
                _row[columnName] = dec is int ? Math.Round(columnContent, (int)dec, MidpointRounding.AwayFromZero) : columnContent;
            });
        }

        public int DataTableFillRowColumnDouble(string columnName, double columnContent)
        {
            return Fill(columnName, columnContent);
        }

        public int DataTableFillRowColumnGuid(string columnName, Guid columnContent)
        {
            return Fill(columnName, columnContent);
        }

        public int BulkInsert(string destinationTableName)
        {
            return Run("BulkInsert " + destinationTableName, () =>
            {
                string table = DataHelper.CheckIdentifier(destinationTableName);
                NpgsqlConnection connection = DataHelper.GetConnection(_sqlConnect);
                Dictionary<string, string> columnTypes = GetColumnTypes(connection, table);
                List<DataColumn> columns = _table.Columns.Cast<DataColumn>().ToList();

                // each value is written in the type the destination column has, so an Int fills a bigint column as well;
                // a type not in the list is left to Npgsql, which takes it from the value
                NpgsqlDbType?[] dbTypes = columns.Select(c =>
                {
                    string typeName;
                    if (!columnTypes.TryGetValue(c.ColumnName, out typeName))
                    {
                        throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Table {0} has no column {1}", table, c.ColumnName));
                    }
                    NpgsqlDbType dbType;
                    return _dbTypes.TryGetValue(typeName, out dbType) ? dbType : (NpgsqlDbType?)null;
                }).ToArray();

                string copy = string.Format(CultureInfo.InvariantCulture, "COPY {0} ({1}) FROM STDIN (FORMAT BINARY)", table, string.Join(", ", columns.Select(c => c.ColumnName)));
                using (NpgsqlBinaryImporter importer = connection.BeginBinaryImport(copy))
                {
                    foreach (DataRow row in _table.Rows)
                    {
                        importer.StartRow();
                        for (int i = 0; i < columns.Count; i++)
                        {
                            object value = row[columns[i]];
                            if (value is DBNull)
                            {
                                importer.WriteNull();
                            }
                            else if (dbTypes[i].HasValue)
                            {
                                importer.Write(value, dbTypes[i].Value);
                            }
                            else
                            {
                                importer.Write(value);
                            }
                        }
                    }
                    importer.Complete();
                }
                dorronoLogging.Log(CoderE.General, SeverityE.Info, string.Format(CultureInfo.InvariantCulture, "BulkInserter.BulkInsert: {0} rows copied into {1}", _table.Rows.Count, table));
            });
        }

        // the internal names (pg_type.typname) of the column types the SqlDbType values fill
        private static readonly Dictionary<string, NpgsqlDbType> _dbTypes = new Dictionary<string, NpgsqlDbType>
        {
            { "varchar", NpgsqlDbType.Varchar },
            { "bpchar", NpgsqlDbType.Char },
            { "text", NpgsqlDbType.Text },
            { "int2", NpgsqlDbType.Smallint },
            { "int4", NpgsqlDbType.Integer },
            { "int8", NpgsqlDbType.Bigint },
            { "numeric", NpgsqlDbType.Numeric },
            { "float4", NpgsqlDbType.Real },
            { "float8", NpgsqlDbType.Double },
            { "bool", NpgsqlDbType.Boolean },
            { "timestamp", NpgsqlDbType.Timestamp },
            { "timestamptz", NpgsqlDbType.TimestampTz },
            { "date", NpgsqlDbType.Date },
            { "uuid", NpgsqlDbType.Uuid }
        };

        private static Dictionary<string, string> GetColumnTypes(NpgsqlConnection connection, string table)
        {
            Dictionary<string, string> columnTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            string sql = "SELECT a.attname, t.typname FROM pg_attribute a JOIN pg_type t ON t.oid = a.atttypid WHERE a.attrelid = CAST(@table AS regclass) AND a.attnum > 0 AND NOT a.attisdropped";
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                command.Parameters.AddWithValue("table", NpgsqlDbType.Text, table);
                using (NpgsqlDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        columnTypes[reader.GetString(0)] = reader.GetString(1);
                    }
                }
            }
            return columnTypes;
        }

        private static Type GetColumnType(SqlDbType type)
        {
            switch (type)
            {
                case SqlDbType.NVarChar:
                case SqlDbType.VarChar:
                case SqlDbType.NChar:
                case SqlDbType.Char:
                case SqlDbType.Text:
                case SqlDbType.NText:
                    return typeof(string);
                case SqlDbType.Int:
                    return typeof(int);
                case SqlDbType.BigInt:
                    return typeof(long);
                case SqlDbType.DateTime:
                    return typeof(DateTime);
                case SqlDbType.Bit:
                    return typeof(bool);
                case SqlDbType.Decimal:
                    return typeof(decimal);
                case SqlDbType.Float:
                    return typeof(double);
                case SqlDbType.UniqueIdentifier:
                    return typeof(Guid);
                default:
                    throw new ArgumentException("Column type not supported: " + type);
            }
        }

        private int Fill(string columnName, object value)
        {
            return Run("DataTableFillRowColumn " + columnName, () => _row[columnName] = value);
        }

        private static int Run(string step, Action action)
        {
            try
            {
                action();
                return 1;
            }
            catch (Exception exc)
            {
                dorronoLogging.Log(CoderE.General, exc, "BulkInserter." + step);
                return 0;
            }
        }
    }
}
