using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using LorraLix.Models;

namespace LorraLix.ExternalAccess
{
    /// <summary>
    /// Despite the name, returns the HttpResponseMessage received, not a request object.
    /// </summary>
    public interface IWebRequest
    {
        /// <summary>
        /// Create a request to the given host with the given parameters.
        /// </summary>
        /// <param name="method"> The method to be used. </param>
        /// <param name="parameters"> The parameters as a dictionary. </param>
        /// <param name="connection"> The full url connection string </param>
        /// <returns> The <see cref="HttpResponseMessage"/> </returns>
        HttpResponseMessage CreateRequest(string method, Dictionary<string, string> parameters, Connection connection);

        /// <summary>
        /// Create an Asynchronous request to the given host with the given parameters.
        /// </summary>
        /// <param name="method"> The method to be used. </param>
        /// <param name="parameters"> The parameters as a dictionary. </param>
        /// <param name="connection"> The full url connection string </param>
        /// <returns> A task of a <see cref="HttpResponseMessage"/> </returns>
        Task<HttpResponseMessage> CreateRequestAsync(string method, Dictionary<string, string> parameters, Connection connection);
    }
}
