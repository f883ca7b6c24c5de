/*
 * Holds string constants that name the XML schema, schema-instance and OPC service namespaces, so
 * these namespace identifiers are written one way wherever they are used.
 */
namespace drvtypes
{
    public class Namespace
    {
        public const string XML_SCHEMA = "http://www.w3.org/2001/XMLSchema";
        public const string XML_SCHEMA_INSTANCE = "http://www.w3.org/2001/XMLSchema-instance";
        public const string OPC = "http://schemas.opcfoundation.org/OPC/";
        public const string OPC_SAMPLE = "http://schemas.opcfoundation.org/OPCSample/";
        public const string OPC_DATA_ACCESS = "http://opcfoundation.org/webservices/XMLDA/10/";
        public const string OPC_DATA_EXCHANGE = "http://opcfoundation.org/webservices/DX/10/";
    }
}
