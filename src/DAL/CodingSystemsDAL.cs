using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.Transactions;
using Npgsql;
using NpgsqlTypes;

namespace MinoTia.EVS.DAL
{
    /// <summary>
    /// Writes and reads the typed DataSets through the PL/pgSQL functions of db/schema.sql. Each
    /// Added, Modified or Deleted row calls the function named after its DataSet (and its table,
    /// where the DataSet holds several), then insert, update or delete, with the row's columns in
    /// order. A row that the function returns is copied back into the DataRow's columns of the same
    /// name. Every database error is handed on as a SqlException: a business error (SQLSTATE MTnnn)
    /// with class 12 and state nnn, anything else with class 16 and state 1.
    /// </summary>
    public static class CodingSystemsDAL
    {
        private const string BusinessErrorPrefix = "MT";

        private static string ConnectionString
        {
            get { return ConfigurationManager.ConnectionStrings["CodingSystems"].ConnectionString; }
        }

        public static void UpdateData<T>(T dataSet) where T : DataSet
        {
            UpdateData(new List<DataSet> { dataSet });
        }

        /// <summary>Writes all the DataSets in one transaction, in list order.</summary>
        public static void UpdateData(List<DataSet> dataSets)
        {
            Run(() =>
            {
                using (TransactionScope scope = new TransactionScope(TransactionScopeOption.Required,
                    new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted }))
                using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
                {
                    connection.Open();
                    foreach (DataSet dataSet in dataSets)
                        foreach (DataTable table in dataSet.Tables)
                            foreach (DataRow row in table.Rows.Cast<DataRow>().ToList())
                                WriteRow(connection, dataSet, table, row);
                    scope.Complete();
                }
            });
        }

        /// <summary>
        /// Calls the result DataSet's select function with the columns of the parameter DataSet's
        /// first row and fills the result DataSet's first table.
        /// </summary>
        public static TResult GetData<TResult, TParam>(TParam parameters) where TResult : DataSet, new() where TParam : DataSet
        {
            TResult result = new TResult();
            DataTable table = result.Tables[0];
            Run(() =>
            {
                using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
                {
                    connection.Open();
                    DataTable parameterTable = parameters.Tables[0];
                    using (NpgsqlCommand command = Command(connection, result.DataSetName + "_select", parameterTable, parameterTable.Rows[0], DataRowVersion.Current))
                    using (NpgsqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            DataRow row = table.NewRow();
                            CopyRecord(reader, row);
                            table.Rows.Add(row);
                        }
                    }
                }
            });
            result.AcceptChanges();
            return result;
        }

        private static void WriteRow(NpgsqlConnection connection, DataSet dataSet, DataTable table, DataRow row)
        {
            string operation;
            switch (row.RowState)
            {
                case DataRowState.Added: operation = "insert"; break;
                case DataRowState.Modified: operation = "update"; break;
                case DataRowState.Deleted: operation = "delete"; break;
                default: return;
            }
            string function = dataSet.DataSetName + (dataSet.Tables.Count > 1 ? "_" + table.TableName : "") + "_" + operation;
            DataRowVersion version = row.RowState == DataRowState.Deleted ? DataRowVersion.Original : DataRowVersion.Current;
            using (NpgsqlCommand command = Command(connection, function, table, row, version))
            using (NpgsqlDataReader reader = command.ExecuteReader())
            {
                if (reader.Read() && row.RowState != DataRowState.Deleted)
                    CopyRecord(reader, row);
            }
        }

        private static NpgsqlCommand Command(NpgsqlConnection connection, string function, DataTable table, DataRow row, DataRowVersion version)
        {
            NpgsqlCommand command = new NpgsqlCommand();
            command.Connection = connection;
            List<string> names = new List<string>();
            foreach (DataColumn column in table.Columns)
            {
                string name = "p" + column.Ordinal;
                names.Add("@" + name);
                command.Parameters.Add(new NpgsqlParameter(name, ParameterType(column.DataType)) { Value = row[column, version] });
            }
            command.CommandText = "SELECT * FROM " + function + "(" + string.Join(", ", names) + ")";
            return command;
        }

        private static NpgsqlDbType ParameterType(Type type)
        {
            if (type == typeof(bool))
                return NpgsqlDbType.Boolean;
            if (type == typeof(int))
                return NpgsqlDbType.Integer;
            return NpgsqlDbType.Text;
        }

        private static void CopyRecord(IDataRecord record, DataRow row)
        {
            for (int i = 0; i < record.FieldCount; i++)
                if (row.Table.Columns.Contains(record.GetName(i)))
                    row[record.GetName(i)] = record.GetValue(i);
        }

        private static void Run(Action work)
        {
            try
            {
                work();
            }
            catch (PostgresException ex) when (ex.SqlState.StartsWith(BusinessErrorPrefix))
            {
                throw SqlErrorReporting.Create(12, byte.Parse(ex.SqlState.Substring(BusinessErrorPrefix.Length)), ex.MessageText, ex.Routine, ex);
            }
            catch (PostgresException ex)
            {
                throw SqlErrorReporting.Create(16, 1, ex.MessageText, ex.Routine, ex);
            }
            catch (NpgsqlException ex)
            {
                throw SqlErrorReporting.Create(16, 1, ex.Message, null, ex);
            }
        }
    }
}
