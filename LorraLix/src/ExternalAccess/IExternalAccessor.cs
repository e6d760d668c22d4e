using System.Collections.Generic;
using System.Threading.Tasks;
using LorraLix.Models;

namespace LorraLix.ExternalAccess
{
    /// <summary>
    /// Sends a request and returns the raw response text.
    /// </summary>
    public interface IExternalAccessor
    {
        /// <summary>
        /// Make a request to the given host with the given parameters.
        /// </summary>
        /// <param name="method"> The method to be used in the URL. </param>
        /// <param name="parameters"> The parameters. </param>
        /// <param name="connection"> The full url connection string. </param>
        /// <returns> The response as a string. </returns>
        string MakeRequest(string method, Dictionary<string, string> parameters, Connection connection);

        /// <summary>
        /// Make an asynchronous request to the given host with the given parameters.
        /// </summary>
        /// <param name="method"> The method to be used in the URL. </param>
        /// <param name="parameters"> The parameters. </param>
        /// <param name="connection"> The full url connection string. </param>
        /// <returns> The response as a string asynchronously. </returns>
        Task<string> MakeRequestAsync(string method, Dictionary<string, string> parameters, Connection connection);
    }
}
