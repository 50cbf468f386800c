// Stand-in for the phone's Windows.Data.Xml.Dom: a thin wrapper handing on to System.Xml.
using System.Collections.Generic;
using System.Linq;

namespace Windows.Data.Xml.Dom
{
    /// <summary>
    /// Only AppendChild is declared here; the platform's IXmlNode has many more members.
    /// </summary>
    public interface IXmlNode
    {
        IXmlNode AppendChild(IXmlNode newChild);
    }

    public class XmlNode : IXmlNode
    {
        internal System.Xml.XmlNode Node;

        public IXmlNode AppendChild(IXmlNode newChild)
        {
            this.Node.AppendChild(((XmlNode)newChild).Node);
            return newChild;
        }

        internal static XmlNode Wrap(System.Xml.XmlNode node)
        {
            return node is System.Xml.XmlElement ? new XmlElement { Node = node } : new XmlNode { Node = node };
        }
    }

    public class XmlElement : XmlNode
    {
        public void SetAttribute(string attributeName, string attributeValue)
        {
            ((System.Xml.XmlElement)this.Node).SetAttribute(attributeName, attributeValue);
        }
    }

    public class XmlNodeList : List<IXmlNode>
    {
        internal XmlNodeList(IEnumerable<IXmlNode> nodes) : base(nodes)
        {
        }
    }

    public class XmlDocument
    {
        private readonly System.Xml.XmlDocument m_document = new System.Xml.XmlDocument();

        public void LoadXml(string xml)
        {
            this.m_document.LoadXml(xml);
        }

        public string GetXml()
        {
            return this.m_document.OuterXml;
        }

        public XmlNodeList GetElementsByTagName(string tagName)
        {
            return new XmlNodeList(this.m_document.GetElementsByTagName(tagName).Cast<System.Xml.XmlNode>().Select(XmlNode.Wrap));
        }

        public IXmlNode CreateTextNode(string data)
        {
            return XmlNode.Wrap(this.m_document.CreateTextNode(data));
        }

        /// <summary>
        /// An XPath that matches nothing gives a wrapper around null here, where the platform
        /// returns null.
        /// </summary>
        public IXmlNode SelectSingleNode(string xpath)
        {
            return XmlNode.Wrap(this.m_document.SelectSingleNode(xpath));
        }
    }
}
