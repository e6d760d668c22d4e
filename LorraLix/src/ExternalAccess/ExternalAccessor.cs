/*
 * The sync and async paths follow the same steps. The first call actually sends the POST and
 * returns the response. A non-success status is rejected, the body is read as text, and the body
 * is handed to the retriever, which extracts the method's result element. Failures are mapped by
 * cause. Name resolution failures become the connection-failure type. Connect failures, and every
 * other HttpRequestException, become the server-unavailable type. WebExceptions with any other
 * status, and all other exceptions, are rethrown unchanged.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Collections.Generic;
using LorraLix.Exceptions;
using LorraLix.Models;

namespace LorraLix.ExternalAccess
{
    /// <summary>
    /// Runs one service call: send, read the body, extract the result. Transport failures are
    /// turned into Pelmerex exceptions so callers only need to handle those types.
    /// </summary>
    public class ExternalAccessor : IExternalAccessor
    {
        /// <summary>
        /// Reads the response body as a string.
        /// </summary>
        private IWebRequsetInvoker _invoker;
        private IWebRequest _webRequest;
        /// <summary>
        /// Extracts the method's result element from the body and maps sentinel results to
        /// exceptions.
        /// </summary>
        private IWebReponseRetriever _resultProcessor;

        public ExternalAccessor(IWebRequsetInvoker _invoker, IWebRequest _webRequest, IWebReponseRetriever _resultProcessor)
        {
            this._invoker = _invoker;
            this._webRequest = _webRequest;
            this._resultProcessor = _resultProcessor;
        }

        public string MakeRequest(string method, Dictionary<string, string>? parameters, Connection connection)
        {
            try
            {
                // Despite the name, this call sends the request and returns the server's response.
                var request = _webRequest.CreateRequest(method, parameters, connection);

                // Null comes back only when method is null.
                if (request == null)
                    return string.Empty;

                // The body is not read in this case, and the thrown exception carries neither the
                // status code nor an inner exception.
                if (!request.IsSuccessStatusCode)
                    throw new PelmerexServerUnavailableException(string.Empty);

                var response = _invoker.Invoke(request);

                // Exceptions thrown by Retrieve, whether Pelmerex types or XML parsing errors,
                // pass through the final bare catch unchanged.
                return _resultProcessor.Retrieve(response, method, connection);
            }
            catch(WebException wex)
            {
                if (wex.Status == WebExceptionStatus.NameResolutionFailure)
                {
                    throw new PelmerexConnectionFailureException(string.Empty, wex);
                }
                else if (wex.Status == WebExceptionStatus.ConnectFailure)
                {
                    throw new PelmerexServerUnavailableException(string.Empty, wex);
                }
                else
                    throw;
            }
            catch (HttpRequestException hre)
            {
                // A failed DNS lookup means the host could not be reached by name, so it is
                // reported as a connection failure rather than as server unavailability.
                if (hre.HttpRequestError == HttpRequestError.NameResolutionError)
                {
                    throw new PelmerexConnectionFailureException(string.Empty, hre);
                }
                else if (hre.HttpRequestError == HttpRequestError.ConnectionError)
                {
                    throw new PelmerexServerUnavailableException(string.Empty, hre);
                }
                else
                    throw new PelmerexServerUnavailableException(string.Empty, hre);
            }
            catch
            {
                // A bare throw preserves the original stack trace.
                throw;
            }
        }

        /// <summary>
        /// Mirrors MakeRequest step for step, so a change to either method should be made in both.
        /// </summary>
        public async Task<string> MakeRequestAsync(string method, Dictionary<string, string>? parameters, Connection connection)
        {
            try
            {
                var request = await _webRequest.CreateRequestAsync(method, parameters, connection);

                if (request == null)
                    return string.Empty;

                if (!request.IsSuccessStatusCode)
                    throw new PelmerexServerUnavailableException(string.Empty);

                var response = await _invoker.InvokeAsync(request);

                return _resultProcessor.Retrieve(response, method, connection);
            }
            catch (WebException wex)
            {
                if (wex.Status == WebExceptionStatus.NameResolutionFailure)
                {
                    throw new PelmerexConnectionFailureException(string.Empty, wex);
                }
                else if (wex.Status == WebExceptionStatus.ConnectFailure)
                {
                    throw new PelmerexServerUnavailableException(string.Empty, wex);
                }
                else
                    throw;
            }
            catch (HttpRequestException hre)
            {
                if (hre.HttpRequestError == HttpRequestError.NameResolutionError)
                {
                    throw new PelmerexConnectionFailureException(string.Empty, hre);
                }
                else if (hre.HttpRequestError == HttpRequestError.ConnectionError)
                {
                    throw new PelmerexServerUnavailableException(string.Empty, hre);
                }
                else
                    throw new PelmerexServerUnavailableException(string.Empty, hre);
            }
            catch
            {
                throw;
            }
        }
    }
}
