/*
 * Runs SQL against SQLite through Microsoft.Data.Sqlite and opens a new connection for each call.
 * Write batches run inside a single transaction, and reads load every result set of a query into
 * its own DataTable. A non-empty connection argument overrides the connection string fixed at
 * construction. The asynchronous methods run the same synchronous code on the thread pool via
 * Task.Run.
 */
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using System.Data;
using System.Collections.Generic;

namespace LorraLix.DataAccess
{
    public class SQLiteProcess : IDataProcessor
    {
        /// <summary>
        /// Used whenever a caller passes an empty connection argument. It is itself empty when the
        /// instance is built with the parameterless constructor, so that instance depends on
        /// callers supplying a connection.
        /// </summary>
        private readonly string _connectionString;

        public SQLiteProcess()
        {
            _connectionString = string.Empty;
        }

        public SQLiteProcess(string databasePath)
        {
            // Pooling lets the open and close in every call reuse underlying connections instead
            // of connecting to the database file anew.
            SqliteConnectionStringBuilder connectionStringBuilder = new SqliteConnectionStringBuilder
            {
                DataSource = databasePath,
                Pooling = true
            };

            _connectionString = connectionStringBuilder.ConnectionString;
        }

        public void Execute(List<DataRequest> requests, string connection = "")
        {

            try
            {
                ProcessExecute(requests, connection);
            }
            catch
            {
                throw;
            }
        }

        public async Task ExecuteAsync(List<DataRequest> requests, string connection = "")
        {
            try
            {
                // Task.Run moves the blocking SQLite work onto a thread-pool thread, and awaiting
                // it rethrows any exception to the caller.
                await Task.Run(() =>
                {
                    ProcessExecute(requests, connection);
                });
            }
            catch
            {
                throw;
            }
        }

        private void ProcessExecute(List<DataRequest> requests, string connection = "")
        {
            if (requests == null || requests.Count == 0)
            {
                return;
            }

            string connectionStringTemp = _connectionString;

            // Only an exact empty string falls back to the stored string; a null argument is not
            // treated as empty and replaces it.
            if (connection != "")
            {
                connectionStringTemp = connection;
            }

            try
            {
                using (SqliteConnection sqlConn = new SqliteConnection(connectionStringTemp))
                {
                    sqlConn.Open();

                    // All requests share one transaction, so a batch either commits completely or,
                    // on any failure, is rolled back with none of its changes kept.
                    using (SqliteTransaction transaction = sqlConn.BeginTransaction())
                    {
                        try
                        {
                            foreach (DataRequest request in requests)
                            {
                                // Each request gets its own command and parameter set, so
                                // parameter names may repeat across requests.
                                using (SqliteCommand command = sqlConn.CreateCommand())
                                {
                                    command.CommandText = request.Query;

                                    if (request.Parameters != null)
                                    {
                                        foreach (DataParameter parameter in request.Parameters)
                                        {
                                            SqliteParameter sqlParameter = command.CreateParameter();
                                            sqlParameter.ParameterName = parameter.Key;

                                            // A parameter whose value equals this marker string is
                                            // bound as DBNull, which is how callers send SQL NULL;
                                            // any other value is bound as given.
                                            if (parameter.Value == "NS_NULL")
                                            {
                                                sqlParameter.Value = System.DBNull.Value;
                                            }
                                            else
                                            {
                                                sqlParameter.Value = parameter.Value;
                                            }

                                            command.Parameters.Add(sqlParameter);
                                        }
                                    }

                                    command.ExecuteNonQuery();
                                }
                            }

                            transaction.Commit();
                        }
                        catch
                        {
                            // Rolling back before rethrowing undoes requests that already ran
                            // earlier in the loop: if the third of five fails, the changes from
                            // the first two are discarded.
                            transaction.Rollback();
                            throw;
                        }
                    }

                    sqlConn.Close();
                }
            }
            catch
            {
                throw;
            }
        }

        public DataSet Retrieve(DataRequest request, string connection)
        {
            try
            {
                return ProcessRetrieve(request, connection);
            }
            catch
            {
                throw;
            }
        }

        public async Task<DataSet> RetrieveAsync(DataRequest request, string connection = "")
        {
            try
            {
                return await Task.Run(() =>
                {
                    return ProcessRetrieve(request, connection);
                });
            }
            catch
            {
                throw;
            }
        }

        private DataSet ProcessRetrieve(DataRequest request, string connection = "")
        {
            // A null request gives an empty DataSet without opening a connection.
            if (request == null)
            {
                return new DataSet();
            }

            string connectionStringTemp = _connectionString;

            if (connection != "")
            {
                connectionStringTemp = connection;
            }

            DataSet resultSet = new DataSet();

            try
            {
                using (SqliteConnection sqlConn = new SqliteConnection(connectionStringTemp))
                {
                    sqlConn.Open();

                    using (SqliteCommand command = sqlConn.CreateCommand())
                    {
                        command.CommandText = request.Query;

                        if (request.Parameters != null)
                        {
                            foreach (DataParameter parameter in request.Parameters)
                            {
                                SqliteParameter sqlParameter = command.CreateParameter();
                                sqlParameter.ParameterName = parameter.Key;

                                if (parameter.Value == "NS_NULL")
                                {
                                    sqlParameter.Value = System.DBNull.Value;
                                }
                                else
                                {
                                    sqlParameter.Value = parameter.Value;
                                }

                                command.Parameters.Add(sqlParameter);
                            }
                        }

                        // Reads run without a transaction, and their parameters are bound the same
                        // way as in ProcessExecute.
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            // DataTable.Load moves the reader to the next result set after each
                            // table and closes it after the last one, so this loop adds one table
                            // per result set; a query with two SELECT statements yields two
                            // tables.
                            while (!reader.IsClosed)
                            {
                                resultSet.Tables.Add().Load(reader);
                            }
                        }
                    }

                    sqlConn.Close();
                }
            }
            catch
            {
                throw;
            }

            return resultSet;
        }
    }
}
