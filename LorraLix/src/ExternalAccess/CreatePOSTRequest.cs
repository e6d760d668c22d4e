/*
 * Builds a SOAP envelope for a named service method and POSTs it to the connection's endpoint,
 * returning the raw HttpResponseMessage without checking its status. BuildRequestData writes each
 * parameter as a child element named after its key, passing both key and value through EscapeURL.
 * The synchronous entry point runs the async one on the thread pool and blocks for its result. A
 * null method name returns null from both entry points, and ExternalAccessor turns that into an
 * empty result.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Net.Http;
using LorraLix.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace LorraLix.ExternalAccess
{
    public class CreatePOSTRequest : IWebRequest
    {
        IHttpClientFactory _clientFactory;

        public CreatePOSTRequest(IHttpClientFactory _clientFactory)
        {
            this._clientFactory = _clientFactory;
        }

        public HttpResponseMessage CreateRequest(string method, Dictionary<string, string>? parameters, Connection connection)
        {
            if (method == null)
                return null;

            // Running the async method on the thread pool keeps its awaits off any synchronization
            // context the blocked caller holds.
            return Task.Run(() => CreateRequestAsync(method, parameters, connection)).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public async Task<HttpResponseMessage> CreateRequestAsync(string method, Dictionary<string, string>? parameters, Connection connection)
        {
            if (method == null)
                return null;

            // The named client uses whatever configuration was registered with the factory under
            // this name.
            using var client = _clientFactory.CreateClient("PelmerexHttpClient");

            var xml = BuildRequestData(method, parameters, connection);
            // connection.EndPoint must be an absolute URI. Otherwise the Uri constructor throws,
            // and the exception propagates to the caller.
            using var requestMessage = new HttpRequestMessage()
            {
                RequestUri = new Uri(connection.EndPoint),
                Method = HttpMethod.Post,
                Content = new StringContent(xml, Encoding.UTF8, "text/xml")
            };

            // Clearing affects only the request headers; the content headers set next are a
            // separate collection.
            requestMessage.Headers.Clear();
            requestMessage.Content.Headers.ContentType = new MediaTypeHeaderValue("text/xml");
            // No separator is inserted between namespace and method. For example, namespace
            // "urn:svc/" and method "Ping" give the SOAPAction "urn:svc/Ping", so the namespace
            // must carry its own trailing separator.
            requestMessage.Headers.Add("SOAPAction", connection.XMLNamespace + method);

            // The factory hands out a new client on each call, so this Accept header does not pile
            // up across requests.
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/xml"));

            // The request message is disposed when the method returns; the response is not
            // disposed here and belongs to the caller.
            return await client.SendAsync(requestMessage);
        }

        private string BuildRequestData(string method, Dictionary<string, string>? parameters, Connection connection)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            sb.Append("<soap:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">");
            sb.Append("<soap:Body>");
            // The method name is written unescaped, both as the element name and, through the
            // namespace, as the xmlns attribute.
            sb.Append("<" + method + " xmlns=\"" + connection.XMLNamespace + "\">");
            if (parameters != null)
            {
                foreach (KeyValuePair<string, string> pair in parameters)
                {
                    // Worked example: key "Name" with value "A&B" becomes "<Name>A%26B</Name>".
                    // EscapeUriString leaves "&" as it is, and the Replace then encodes it.
                    sb.Append("<" + EscapeURL(pair.Key) + ">" + EscapeURL(pair.Value) + "</" + EscapeURL(pair.Key) + ">");
                }
            }
            sb.Append("</" + method + ">");
            sb.Append("</soap:Body>");
            sb.Append("</soap:Envelope>");

            return sb.ToString();
        }

        /// <summary>
        /// A null key or value is written as the literal text "NULL". Strings longer than 32766
        /// characters are written unchanged; shorter ones are percent-encoded, ampersands too, so
        /// that they cannot break the XML envelope.
        /// </summary>
        private static string EscapeURL(string input)
        {
            if (input == null)
            {
                return "NULL";
            }
            else
            {
                return input.Length <= 32766 ? Uri.EscapeUriString(input).Replace("&", "%26") : input;
            }
        }
    }
}
