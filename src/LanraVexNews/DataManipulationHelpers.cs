using System.IO;
using System.Data;
using System.Xml;
using System.Xml.Serialization;

namespace EvriRen.Modules.LanraVexNews
{
    /// <summary>
    /// Provides common methods to observe when manipulating server objects.
    /// </summary>
    public static class DataManipulationHelpers
    {
        /// <summary>
        /// Serializes the provided object to a string.
        /// </summary>
        /// <param name="value">The object to serialize.</param>
        /// <returns>Serialized representation of the provided object.</returns>
        public static string SerializeToString(object value)
        {
            // The namespace list holds only an empty prefix and namespace, so the serializer
            // writes no xsi or xsd declarations on the root element.
            System.Xml.Serialization.XmlSerializerNamespaces xmlNameSpace = new System.Xml.Serialization.XmlSerializerNamespaces(
                                    new System.Xml.XmlQualifiedName[] {
                                    System.Xml.XmlQualifiedName.Empty});
            System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(value.GetType());
            XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
            xmlWriterSettings.Indent = true;
            // No XML declaration is written, so the result can be embedded inside another XML
            // document as a fragment.
            xmlWriterSettings.OmitXmlDeclaration = true;
            StringWriter stringWriter = new StringWriter();
            using (stringWriter)
            {
                using (System.Xml.XmlWriter xmlWriter = System.Xml.XmlWriter.Create(stringWriter, xmlWriterSettings))
                {
                    xs.Serialize(xmlWriter, value, xmlNameSpace);
                    // This reads the writer before the XmlWriter is disposed, so any output still
                    // buffered in the XmlWriter may not be in the returned string yet.
                    return stringWriter.ToString();
                }
            }
        }

        /// <summary>
        /// Converts the provided DataTable to XML.
        /// </summary>
        /// <param name="dt">The DataTable to convert.</param>
        /// <returns>XML representation of the DataTable.</returns>
        public static string ConvertDatatableToXML(DataTable dt)
        {
            MemoryStream str = new MemoryStream();
            // Passing true writes the table schema inline ahead of the rows, so the XML can be
            // read back into a table with its column types.
            dt.WriteXml(str, true);
            // The stream must be rewound after writing, or ReadToEnd starts at the end and returns
            // an empty string.
            str.Seek(0, SeekOrigin.Begin);
            StreamReader sr = new StreamReader(str);
            string xmlstr;
            xmlstr = sr.ReadToEnd();
            return (xmlstr);
        }

        /// <summary>
        /// Converts a DataRow to an XmlDocument.
        /// </summary>
        /// <param name="dataRow">The DataRow to convert to an XmlDocument.</param>
        /// <returns>XML representation of the DataRow.</returns>
        public static string ConvertDataRowToXML(DataRow dataRow)
        {
            string xml = string.Empty;

            // Clone copies only the structure, so the row is imported into a separate table and
            // the source table is never modified.
            DataTable newTable = dataRow.Table.Clone();
            newTable.ImportRow(dataRow);
            // Each Remove throws if the column does not exist, so the source table must have all
            // four of these columns.
            newTable.Columns.Remove("City");
            newTable.Columns.Remove("Region");
            newTable.Columns.Remove("Country");
            newTable.Columns.Remove("Geo");
            using (StringWriter tableWriter = new StringWriter())
            {
                newTable.WriteXml(tableWriter);
                // Characters that XML does not allow are cleaned before parsing, so the parse does
                // not fail on them.
                XmlNode xDoc = DotNetNuke.Common.Globals.GetContent(StringHelpers.CleanInvalidHexadecimalChars(tableWriter.ToString()), "article");
                xDoc = xDoc.SelectSingleNode("//article");
                // Only the inner XML is returned: the column elements of the single row without
                // their enclosing element.
                xml = xDoc.InnerXml;
            }
            newTable.Dispose();

            return xml;
        }

        /// <summary>
        /// Converts a DataRow to an XmlDocument.
        /// </summary>
        /// <param name="dataRow">The DataRow to convert to an XmlDocument.</param>
        /// <returns>XML representation of the DataRow.</returns>
        public static string ConvertGalleryDataRowToXML(DataRow dataRow)
        {
            string xml = string.Empty;

            DataTable newTable = dataRow.Table.Clone();
            newTable.ImportRow(dataRow);

            // This throws if the source table has no ImageInfo column.
            newTable.Columns.Remove("ImageInfo");

            using (StringWriter tableWriter = new StringWriter())
            {
                newTable.WriteXml(tableWriter);
                XmlNode xDoc = DotNetNuke.Common.Globals.GetContent(StringHelpers.CleanInvalidHexadecimalChars(tableWriter.ToString()), "article");
                // Unlike the article version, this selects a Table node, which DataTable.WriteXml
                // uses when the table has no name.
                xDoc = xDoc.SelectSingleNode("//Table");
                xml = xDoc.InnerXml;
            }
            newTable.Dispose();

            return xml;
        }

        /// <summary>
        /// Converts an XML string to a DataTable.
        /// </summary>
        /// <param name="XMLData">The string containing the XML.</param>
        /// <returns>The <see cref="DataTable"/> representing structured data.</returns>
        public static DataTable ConvertXMLToDatatable(string XMLData)
        {
            DataSet ds = new DataSet();
            using (StringReader read = new StringReader(XMLData))
            {
                // DTDs are prohibited and no resolver is set, so the input cannot pull in external
                // entities or documents.
                using (XmlReader reader = XmlReader.Create(read, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
                {
                    ds.ReadXml(reader);
                }
            }

            // This throws when the XML yields no table, so the input must hold at least one row
            // element.
            return ds.Tables[0];
        }
    }
}
