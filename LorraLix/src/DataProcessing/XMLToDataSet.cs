using System.Data;
using System.Xml;

namespace LorraLix.DataProcessing
{
	public class XMLToDataSet : IStringToDataSet
	{
		/// <summary>
		/// Cpnverts an XML string to a data set
		/// </summary>
		/// <param name="xmlString"></param>
		/// <returns></returns>
		public DataSet Convert(string xmlString)
		{
			// Both null and empty input give an empty set and do not throw.
			if (string.IsNullOrEmpty(xmlString))
			{
				return new DataSet();
			}

			XmlDocument xmlDocument = new XmlDocument();

			try
			{
				//create the data set to store the converted xml string
				DataSet returnValue = new DataSet();

				// load the xml string into the document
				xmlDocument.LoadXml(xmlString);

				// create an xmlnodereader, and point it at the document root node
				// this removes the root node, allowing immediate iteration and
				// extraction of elemet data
				using (XmlNodeReader reader = new XmlNodeReader(xmlDocument))
				{
					returnValue.ReadXml(reader);
				}

				return returnValue;
			}
			catch
			{
				//return empty data set
				return new DataSet();
			}
		}
	}
}
