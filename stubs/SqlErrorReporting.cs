// Stand-in for SQL Server's error reporting. The database is PostgreSQL, but the services read
// database errors as System.Data.SqlClient.SqlException (Class, State, Errors[0].Message), which has
// no public constructor. This file builds one through Mono's non-public SqlError constructor,
// SqlErrorCollection.Add and SqlException.CreateException.
using System;
using System.Data.SqlClient;
using System.Reflection;

namespace MinoTia.EVS.DAL
{
    internal static class SqlErrorReporting
    {
        private const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Instance;

        public static SqlException Create(byte errorClass, byte state, string message, string procedure, Exception inner)
        {
            SqlError error = (SqlError)Activator.CreateInstance(typeof(SqlError), Hidden, null,
                new object[] { 50000, state, errorClass, "PostgreSQL", message, procedure, 0, inner }, null);
            SqlErrorCollection errors = (SqlErrorCollection)Activator.CreateInstance(typeof(SqlErrorCollection), true);
            typeof(SqlErrorCollection).GetMethod("Add", Hidden).Invoke(errors, new object[] { error });
            MethodInfo create = typeof(SqlException).GetMethod("CreateException", BindingFlags.NonPublic | BindingFlags.Static,
                null, new[] { typeof(SqlErrorCollection), typeof(string) }, null);
            return (SqlException)create.Invoke(null, new object[] { errors, "15.0" });
        }
    }
}
