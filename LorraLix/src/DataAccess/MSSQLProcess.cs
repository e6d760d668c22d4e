/*
 * Implements IDataProcessor for SQL Server, choosing a connection string by name from the
 * dictionary given at construction. The two Execute methods run every request in the list as a
 * non-query inside one transaction on one connection, and commit only after the last one succeeds.
 * The two Retrieve methods bind parameters to a data adapter's select command and fill a new
 * DataSet. Each call opens and disposes its own connection, so calls share no state beyond the
 * connection-string map.
 */
using System.Data;
using Microsoft.Data.SqlClient;

namespace LorraLix.DataAccess
{
	/// <summary>
	/// Data processor for requesting MSSQL data
	/// </summary>
	internal class MSSQLProcess : IDataProcessor
	{
		/// <summary>
		/// Maps connection names to connection strings; every method indexes it with the connection
		/// argument, so an unknown name throws KeyNotFoundException before any connection is
		/// opened.
		/// </summary>
		private readonly Dictionary<string, string> _connectionStrings;

		internal MSSQLProcess(Dictionary<string, string> connectionStrings)
		{
			_connectionStrings = connectionStrings;
		}

		public void Execute(List<DataRequest> requests, string connection = "")
		{
			//don't run any requests if the request list is null or empty
			if (requests == null || requests.Count == 0) { return; }

			try
			{
				using (SqlConnection conn = new SqlConnection(_connectionStrings[connection]))
				{
					conn.Open();

					// One transaction spans the whole list, so if the third of five requests
					// fails, the first two are rolled back as well and nothing is committed.
					using (SqlTransaction trans = conn.BeginTransaction())
					{
						try
						{
							foreach (DataRequest request in requests)
							{
								using (SqlCommand command = conn.CreateCommand())
								{
									// The timeout is in seconds, so each statement may run for up
									// to ten minutes.
									command.CommandTimeout = 600;
									// Required because the connection has a pending local
									// transaction; without it SqlClient refuses to run the
									// command.
									command.Transaction = trans;
									command.CommandText = request.Query;

									if (request.Parameters != null)
									{
										foreach (DataParameter par in request.Parameters)
										{
											SqlParameter param = command.CreateParameter();
											param.ParameterName = par.Key;

											// The literal string NULL becomes a database null.
											// This test runs first, so a structured parameter
											// whose Value is NULL is also sent as DBNull rather
											// than as its table.
											if (par.Value == "NULL")
											{
												param.Value = DBNull.Value;
											}
											else if (par.Type == SqlDbType.Structured)
											{
												// For a table-valued parameter, TypeName names the
												// server table type and the DataTable is sent as its
												// rows.
												param.TypeName = par.TableType;
												param.Value = par.TableValue;
											}
											else
											{
												param.Value = par.Value;
											}

											command.Parameters.Add(param);
										}
									}

									// TableParameters is never null because the DataRequest
									// constructor always creates the list; these are bound as
									// structured parameters after the scalar ones.
									foreach (DataTableParameter par in request.TableParameters)
									{
										command.Parameters.Add(new SqlParameter(par.Key, SqlDbType.Structured) { TypeName = par.Type, Value = par.Value });
									}

									command.ExecuteNonQuery();
								}
							}

							trans.Commit();
						}
						catch
						{
							// Undoes every statement already run from this list, then rethrows so
							// the caller sees the original exception.
							trans.Rollback();
							throw;
						}
					}

					conn.Close();
				}
			}
			catch
			{
				throw;
			}
		}

		public async Task ExecuteAsync(List<DataRequest> requests, string connection = "")
		{
			//don't run any requests if the request list is null or empty
			if (requests == null || requests.Count == 0) { return; }

			try
			{
				using (SqlConnection sqlConnection = new SqlConnection(_connectionStrings[connection]))
				{
					// Opening the connection and committing stay synchronous here; only each
					// statement's execution is awaited.
					sqlConnection.Open();

					using (SqlTransaction transaction = sqlConnection.BeginTransaction())
					{
						try
						{
							foreach (DataRequest request in requests)
							{
								using (SqlCommand command = sqlConnection.CreateCommand())
								{
									command.CommandTimeout = 600;
									command.Transaction = transaction;
									command.CommandText = request.Query;

									if (request.Parameters != null)
									{
										foreach (DataParameter par in request.Parameters)
										{
											SqlParameter param = command.CreateParameter();
											param.ParameterName = par.Key;

											if (par.Value == "NULL")
											{
												param.Value = DBNull.Value;
											}
											else if (par.Type == SqlDbType.Structured)
											{
												param.TypeName = par.TableType;
												param.Value = par.TableValue;
											}
											else
											{
												param.Value = par.Value;
											}

											command.Parameters.Add(param);
										}
									}

									foreach (DataTableParameter par in request.TableParameters)
									{
										command.Parameters.Add(new SqlParameter(par.Key, SqlDbType.Structured) { TypeName = par.Type, Value = par.Value });
									}

									await command.ExecuteNonQueryAsync();
								}
							}

							transaction.Commit();
						}
						catch
						{
							transaction.Rollback();
							throw;
						}
					}

					sqlConnection.Close();
				}
			}
			catch
			{
				throw;
			}
		}

		/// <summary>
		/// Returns a data set from an MSSQL data request
		/// </summary>
		/// <param name="request"></param>
		/// <remarks>
		/// Must supply query
		/// Get and table columns must include all columns in table
		/// Update and Insert values must supply a Key and Value
		/// </remarks>
		/// <returns></returns>
		/// <exception cref="Exception"></exception>
		public DataSet Retrieve(DataRequest request, string connection = "")
		{
			if (request == null) { return new DataSet(); }

			//setup the returning data table
			DataSet result = new DataSet();

			try
			{
				using (SqlConnection Conn = new SqlConnection(_connectionStrings[connection]))
				{
					Conn.Open();

					// The adapter builds its own SelectCommand from the query and the open
					// connection; parameters must go onto that command because it is the one Fill
					// runs.
					using (SqlDataAdapter da = new SqlDataAdapter(request.Query, Conn))
					{
						// This command only creates the parameter objects; nothing is executed on
						// it.
						using (SqlCommand smd = Conn.CreateCommand())
						{
							if (request.Parameters != null)
							{
								foreach (DataParameter par in request.Parameters)
								{
									SqlParameter param = smd.CreateParameter();
									param.ParameterName = par.Key;

									if (par.Value == "NULL")
									{
										param.Value = DBNull.Value;
									}
									else if (par.Type == SqlDbType.Structured)
									{
										param.TypeName = par.TableType;
										param.Value = par.TableValue;
									}
									else
									{
										param.Value = par.Value;
									}

									da.SelectCommand.Parameters.Add(param);
								}
							}

							foreach (DataTableParameter par in request.TableParameters)
							{
								da.SelectCommand.Parameters.Add(new SqlParameter(par.Key, SqlDbType.Structured) { TypeName = par.Type, Value = par.Value });
							}

							// Because the connection is already open, Fill leaves it open; each
							// result set becomes a table, and callers read the first one as
							// Tables[0].
							da.Fill(result);
						}
					}

					Conn.Close();
				}
			}
			catch
			{
				throw;
			}

			return result;
		}

		public async Task<DataSet> RetrieveAsync(DataRequest request, string connection = "")
		{
			if (request == null) { return new DataSet(); }

			//setup the returning data table
			DataSet returnData = new DataSet();

			try
			{
				using (SqlConnection sqlConnection = new SqlConnection(_connectionStrings[connection]))
				{
					sqlConnection.Open();

					using (SqlDataAdapter adapter = new SqlDataAdapter(request.Query, sqlConnection))
					{
						using (SqlCommand command = sqlConnection.CreateCommand())
						{
							if (request.Parameters != null)
							{
								foreach (DataParameter par in request.Parameters)
								{
									SqlParameter parameter = command.CreateParameter();
									// As in the sync path, SqlDbType is inferred from the value;
									// it is set explicitly only for table-valued parameters.
									if (par.Type == SqlDbType.Structured)
									{
										parameter.SqlDbType = par.Type;
									}
									parameter.ParameterName = par.Key;

									if (par.Value == "NULL")
									{
										parameter.Value = DBNull.Value;
									}
									else if (par.Type == SqlDbType.Structured)
									{
										parameter.TypeName = par.TableType;
										parameter.Value = par.TableValue;
									}
									else
									{
										parameter.Value = par.Value;
									}

									adapter.SelectCommand.Parameters.Add(parameter);
								}
							}

							foreach (DataTableParameter par in request.TableParameters)
							{
								adapter.SelectCommand.Parameters.Add(new SqlParameter(par.Key, SqlDbType.Structured) { TypeName = par.Type, Value = par.Value });
							}

							// The blocking Fill runs on a thread-pool thread so the caller can
							// await it; the Open call above still blocks.
							await Task.Run(() => adapter.Fill(returnData));
						}
					}
					
					sqlConnection.Close();
				}
			}
			catch
			{
				throw;
			}

			return returnData;
		}
	}
}
