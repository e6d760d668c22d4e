/*
 * Reads the body of an already received HttpResponseMessage as text; despite the parameter name,
 * nothing is sent here. Invoke runs the async read on the thread pool and blocks until it
 * completes.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace LorraLix.ExternalAccess
{
    public class InvokeWebRequest : IWebRequsetInvoker
    {
        public string Invoke(HttpResponseMessage request)
        {
            try
            {
                return Task.Run(request.Content.ReadAsStringAsync).ConfigureAwait(false).GetAwaiter().GetResult();
            }
            catch
            {
                throw;
            }
        }

        public async Task<string> InvokeAsync(HttpResponseMessage request)
        {
            try
            {
                return await request.Content.ReadAsStringAsync();
            }
            catch
            {
                throw;
            }
        }
    }
}
