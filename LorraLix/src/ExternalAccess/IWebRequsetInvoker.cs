using System.Net.Http;
using System.Threading.Tasks;

namespace LorraLix.ExternalAccess
{
    /// <summary>
    /// Takes an HttpResponseMessage and returns its content as a string.
    /// </summary>
    public interface IWebRequsetInvoker
    {
        /// <summary>
        /// Send the request to the server and retrieve it's response.
        /// </summary>
        /// <param name="request"> The request </param>
        /// <returns> The response as a string </returns>
        string Invoke(HttpResponseMessage request);

        /// <summary>
        /// Send an asynchronous request to the server and asynchronously retrieve it's response
        /// </summary>
        /// <param name="request"> The request to be sent </param>
        /// <returns> The response as a string </returns>
        Task<string> InvokeAsync(HttpResponseMessage request);
    }
}
