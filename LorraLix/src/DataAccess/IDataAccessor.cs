using System.Collections.Generic;
using System.Data;
using System.Threading.Tasks;

namespace LorraLix.DataAccess
{
    /// <summary>
    /// The outer data access contract used by callers; SQLiteAccessRetry adds retries around an
    /// IDataProcessor.
    /// </summary>
    public interface IDataAccessor
    {
        /// <summary>
        /// Executes a list of data requests against a database.
        /// </summary>
        /// <param name="requests"> The data requests to be executed </param>
        /// <param name="connection"> (Optional) The connection string to use </param>
        void Execute(List<DataRequest> requests, string connection = "");

        /// <summary>
        /// Executes a list of data requests against a database asynchronously.
        /// </summary>
        /// <param name="requests"> The data requests to be executed </param>
        /// <param name="connection"> (Optional) The connection string to use </param>
        Task ExecuteAsync(List<DataRequest> requests, string connection = "");

        /// <summary>
        /// Executes a reader against the given request.
        /// </summary>
        /// <param name="request"> The query and its parameters </param>
        /// <param name="connection"> (Optional) The connection string to use </param>
        DataSet Retrieve(DataRequest request, string connection = "");

        /// <summary>
        /// Executes a reader against the given request asynchronously.
        /// </summary>
        /// <param name="request"> The query and its parameters </param>
        /// <param name="connection"> (Optional) The connection string to use </param>
        Task<DataSet> RetrieveAsync(DataRequest request, string connection = "");
    }
}
