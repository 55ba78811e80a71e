/*
 * Serves as the base for every test class that uses the database: each test starts with the listed
 * tables truncated, and each notification the services raise while the test runs is recorded in a
 * list. The constructor subscribes a handler to the static Notification.Changed event and Dispose
 * removes it. Query and Execute open a fresh Npgsql connection from the "CodingSystems" connection
 * string for each call. Tests run one at a time because they share these tables and the static
 * event.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using MinoTia.EVS.CTSEdit.NotificationManager;
using MinoTia.EVS.CTSEventing;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Backend.Tests
{
    /// <summary>
    /// Base of the tests that go through the database that db/start runs: each test begins with
    /// empty tables and records the notifications that the services send.
    /// </summary>
    public abstract class TestDatabase : IDisposable
    {
        /// <summary>
        /// Holds one entry per notification as "kind id operation", for example "ValueSet V1
        /// update". The time argument is dropped.
        /// </summary>
        protected readonly List<string> Notifications = new List<string>();

        protected TestDatabase()
        {
            // CASCADE also empties any table with a foreign key to one of these, so truncating
            // them in one statement cannot be blocked by references between them.
            Execute("TRUNCATE map, map_entry, code_system, attribute, association, concept, concept_property, relation, "
                  + "concept_associations_to_c_multi_attribute, value_set, referenced_code, value_set_constructor, "
                  + "value_set_code, vocabulary_domain, vocabulary_domain_value_set, voc_nested_value_set CASCADE");
            // The event is static. A test instance that stayed subscribed would keep adding to its
            // own list, which is why Dispose detaches the handler.
            Notification.Changed += Record;
        }

        public void Dispose()
        {
            Notification.Changed -= Record;
        }

        private void Record(string kind, string id, DateTime time, OperationType operation)
        {
            lock (Notifications)
                Notifications.Add(kind + " " + id + " " + operation);
        }

        /// <summary>
        /// Runs a statement through Query and discards the rows. Statements without result sets
        /// simply yield an empty list.
        /// </summary>
        public static void Execute(string sql, params object[] values)
        {
            Query(sql, values);
        }

        /// <summary>The rows of a query, each as its columns' values joined by '|' (null as "").</summary>
        public static List<string> Query(string sql, params object[] values)
        {
            List<string> rows = new List<string>();
            using (NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["CodingSystems"].ConnectionString))
            {
                connection.Open();
                using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
                {
                    // Parameters are named by position, p0, p1 and so on, so SQL refers to them as
                    // @p0 and onward. For example, Expansion passes a value set id as @p0.
                    for (int i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("p" + i, values[i]);
                    using (NpgsqlDataReader reader = command.ExecuteReader())
                        while (reader.Read())
                        {
                            // Convert.ToString turns DBNull into "", so a null column shows as an
                            // empty field, as in "D2||". Booleans show as "True" or "False".
                            string[] columns = new string[reader.FieldCount];
                            for (int i = 0; i < reader.FieldCount; i++)
                                columns[i] = Convert.ToString(reader.GetValue(i));
                            rows.Add(string.Join("|", columns));
                        }
                }
            }
            return rows;
        }
    }
}
