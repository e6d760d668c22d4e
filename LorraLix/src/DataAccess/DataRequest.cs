using System.Data;

namespace LorraLix.DataAccess
{
	public struct DataParameter
	{
		/// <summary>
		/// Key for the parameter, prefixed with $ and matching a parameter name in the query
		/// </summary>
		public string Key { get; set; }
		/// <summary>
		/// Value to store in the parameter
		/// </summary>
		public string Value { get; set; }
		public DataTable TableValue { get; set; }
		public SqlDbType Type { get; set; }
		public string TableType { get; set; }
	}

	/// <summary>
	/// Query and parameter model for querying a data source, such as a database
	/// </summary>
	public class DataRequest
	{
		/// <summary>
		/// Query to run against the data source
		/// </summary>
		public readonly string Query;

		/// <summary>
		/// List of parameters to bind to the query
		/// </summary>
		public readonly List<DataParameter> Parameters;
		/// <summary>
		/// List of table parameters to bind to the query
		/// </summary>
		public readonly List<DataTableParameter> TableParameters;

		public DataRequest(
			string query,
			List<DataParameter>? parameters = null,
			List<DataTableParameter>? tableParameters = null
		)
		{
			Query = query;

			if (parameters != null)
			{
				// The lists are copied, so later changes to the caller's list do not affect this
				// request.
				Parameters = new List<DataParameter>(parameters);
			}
			else
			{
				Parameters = new List<DataParameter>();
			}

			if (tableParameters != null)
			{
				TableParameters = new List<DataTableParameter>(tableParameters);
			}
			else
			{
				TableParameters = new List<DataTableParameter>();
			}
		}

		/// <summary>
		/// Adds a parameter to the current Parameters list
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <param name="type"></param>
		public void AddParameter(string key, string value, SqlDbType type = SqlDbType.Text)
		{
			// Null keys or values are silently dropped rather than rejected.
			if (key == null || value == null) { return; }

			Parameters.Add(new DataParameter()
			{
				Key = key,
				Value = value,
				Type = type
			});
		}

		/// <summary>
		/// Adds a table parameter to the current TableParameters list
		/// </summary>
		/// <param name="key"></param>
		/// <param name="value"></param>
		/// <param name="type"></param>
		public void AddTableParameter(string key, DataTable value, string type)
		{
			if (key == null || value == null || type == null) { return; }

			TableParameters.Add(new DataTableParameter()
			{
				Key = key,
				Value = value,
				Type = type
			});
		}
	}

	public struct DataTableParameter
	{
		public string Key { get; set; }
		public string Type { get; set; }
		public DataTable Value { get; set; }
	}
}
