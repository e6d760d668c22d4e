/*
 * Immutable pair of a service endpoint URI string and the XML namespace used for SOAP elements and
 * actions.
 */
namespace LorraLix.Models
{
    public class Connection
    {
        public string EndPoint { get; private set; }

        public string XMLNamespace { get; private set; }


        public Connection(string endPoint, string XMLNamespace)
        {
            this.EndPoint = endPoint;
            this.XMLNamespace = XMLNamespace;
        }
    }
}
