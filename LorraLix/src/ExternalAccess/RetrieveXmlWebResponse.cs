/*
 * Parses a SOAP response body and returns the text of its first element named after the method
 * plus "Result". Three sentinel values are turned into Pelmerex exceptions instead of being
 * returned.
 */
using LorraLix.Models;
using System.Linq;
using System.Xml.Linq;
using LorraLix.Exceptions;

namespace LorraLix.ExternalAccess
{
    public class RetrieveXmlWebResponse : IWebReponseRetriever
    {
        public string Retrieve(string response, string method, Connection connection)
        {
            try
            {
                // An empty or malformed body throws XmlException, which propagates to
                // ExternalAccessor.
                var xmlDoc = XDocument.Parse(response);

                // Worked example: method "Ping" with namespace "urn:svc/" looks for
                // {urn:svc/}PingResult. First throws InvalidOperationException if no such element
                // exists.
                var result = xmlDoc.Descendants(XNamespace.Get(connection.XMLNamespace) + $"{method}Result").First().Value;

                if (result == "INVALID_VERSION")
                    throw new PelmerexOutOfDateException(result);
                else if (result == "INVALID_USER")
                    throw new PelmerexInvalidUserException(result);
                else if (result == "ZP_MAINTENANCE")
                    throw new PelmerexMaintenanceException(result);

                return result;
            }
            catch
            {
                throw;
            }
        }
    }
}
