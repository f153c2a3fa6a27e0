using System;
using System.Configuration;
using System.Data;
using System.Linq;
using MySqlConnector;

namespace Velveria.Framework.DataValue
{
    // Each DAC method calls the MariaDB stored procedure of its own name (db/procedures.sql).
    public abstract class DacBase
    {
        protected static MySqlParameter In(string name, object value)
        {
            return new MySqlParameter(name, value ?? DBNull.Value);
        }

        protected static MySqlParameter Out(string name, MySqlDbType type)
        {
            return new MySqlParameter(name, type) { Direction = ParameterDirection.Output };
        }

        // Runs the procedure, fills its OUT parameters and returns its result set (empty where it has none).
        protected static DataTable Run(string procedure, params MySqlParameter[] parameters)
        {
            using (var connection = new MySqlConnection(ConfigurationManager.ConnectionStrings["Belnenix"].ConnectionString))
            using (var command = new MySqlCommand(procedure, connection) { CommandType = CommandType.StoredProcedure })
            {
                command.Parameters.AddRange(parameters);
                var table = new DataTable();
                new MySqlDataAdapter(command).Fill(table);
                return table;
            }
        }

        // Runs a procedure whose answer is its OUT parameter o_result.
        protected static int RunResult(string procedure, params MySqlParameter[] parameters)
        {
            var result = Out("o_result", MySqlDbType.Int32);
            Run(procedure, parameters.Concat(new[] { result }).ToArray());
            return ToInt(result);
        }

        protected static int ToInt(MySqlParameter parameter)
        {
            return parameter.Value == null || parameter.Value == DBNull.Value ? 0 : Convert.ToInt32(parameter.Value);
        }

        protected static string ToStr(MySqlParameter parameter)
        {
            return parameter.Value == null || parameter.Value == DBNull.Value ? "" : Convert.ToString(parameter.Value);
        }

        // The first row as a plain object, property by column name; null where there is no row.
        protected static T ToModel<T>(DataTable table) where T : new()
        {
            if (table.Rows.Count == 0)
                return default(T);
            var model = new T();
            foreach (var property in typeof(T).GetProperties())
            {
                if (table.Columns.Contains(property.Name) && table.Rows[0][property.Name] != DBNull.Value)
                    property.SetValue(model, Convert.ChangeType(table.Rows[0][property.Name], property.PropertyType), null);
            }
            return model;
        }
    }
}
