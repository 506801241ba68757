/*
 * Converts objects of type T to and from XML text. Serialize binds the configuration prefix to the
 * configuration namespace and decodes the stream as UTF-8. Deserialize reads with a caller-given
 * default namespace, and DeserializeIgnoreNamespace reads through a reader that reports every node
 * in the configuration namespace.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace calraTia
{
    internal class Serializer<T>
    {

        private XmlSerializer GetSerializer()
        {
            return new XmlSerializer(typeof(T));
        }

        private XmlSerializer GetSerializer(string ns)
        {
            return new XmlSerializer(typeof(T), ns);
        }


        public string Serialize(T obj)
        {
            using (MemoryStream memoryStream = new MemoryStream())
            {
                XmlSerializerNamespaces xmlns = new XmlSerializerNamespaces();
                xmlns.Add(Constants.CONFIG_NAMESPACE_PREFIX, Constants.CONFIG_NAMESPACE_V1);

                GetSerializer().Serialize(memoryStream, obj, xmlns);
                return UTF8Encoding.UTF8.GetString(memoryStream.ToArray());
            }
        }


        public T Deserialize(String str, string ns)
        {
            return (T)GetSerializer(ns).Deserialize(new StringReader(str));
        }

        public T DeserializeIgnoreNamespace(String str)
        {
            XmlTextReader xtr = new NamespaceIgnorantXmlTextReader(new StringReader(str));
            return (T)GetSerializer().Deserialize(xtr);
        }
    }

    internal class NamespaceIgnorantXmlTextReader : XmlTextReader
    {
        public NamespaceIgnorantXmlTextReader(System.IO.TextReader reader) : base(reader) { }

        /// <summary>
        /// Every node reports the configuration namespace, so a document with no namespace or
        /// another namespace still matches a type that expects that namespace.
        /// </summary>
        public override string NamespaceURI
        {
            get
            {
                return Constants.CONFIG_NAMESPACE_V1;
            }
        }
    }
}
