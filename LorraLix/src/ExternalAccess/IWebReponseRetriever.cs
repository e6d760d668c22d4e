using System.Net.Http;
using LorraLix.Models;

namespace LorraLix.ExternalAccess
{
    /// <summary>
    /// Reads the content of a response for the given method and connection.
    /// </summary>
    public interface IWebReponseRetriever
    {
        /// <summary>
        /// Retrieve the response from the request.
        /// </summary>
        /// <returns> The response content </returns>
        string Retrieve(string response, string method, Connection connection);
    }
}
