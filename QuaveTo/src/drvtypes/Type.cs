using System.Xml;

namespace drvtypes
{
    /// <summary>
    /// The XML schema data types of the items, and the .NET type each stands for.
    /// </summary>
    public class Type
    {
        public static readonly XmlQualifiedName FLOAT = new XmlQualifiedName("float", Namespace.XML_SCHEMA);
        public static readonly XmlQualifiedName BOOLEAN = new XmlQualifiedName("boolean", Namespace.XML_SCHEMA);
        public static readonly XmlQualifiedName LONG = new XmlQualifiedName("long", Namespace.XML_SCHEMA);
        public static readonly XmlQualifiedName STRING = new XmlQualifiedName("string", Namespace.XML_SCHEMA);

        /// <summary>The .NET type of an item data type; object for any other.</summary>
        public static System.Type GetSystemType(XmlQualifiedName dataType)
        {
            if (dataType == FLOAT) return typeof(float);
            if (dataType == BOOLEAN) return typeof(bool);
            if (dataType == LONG) return typeof(long);
            if (dataType == STRING) return typeof(string);
            return typeof(object);
        }
    }
}
