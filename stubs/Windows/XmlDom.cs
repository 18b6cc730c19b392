// Stand-in for the Windows Runtime host: Windows.Data.Xml.Dom over System.Xml.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Windows.Data.Xml.Dom
{
    /// <summary>
    /// Only InnerText and AppendChild are offered; the platform's IXmlNode also has node type,
    /// parent, child and attribute members.
    /// </summary>
    public interface IXmlNode
    {
        string InnerText { get; }
        IXmlNode AppendChild(IXmlNode newChild);
    }

    public class XmlNode : IXmlNode
    {
        internal XmlNode(global::System.Xml.XmlNode node) { Node = node; }
        internal global::System.Xml.XmlNode Node { get; private set; }

        internal static IXmlNode Wrap(global::System.Xml.XmlNode node)
        {
            return node is global::System.Xml.XmlElement ? new XmlElement(node) : new XmlNode(node);
        }

        public string InnerText { get { return Node.InnerText; } }

        public IXmlNode AppendChild(IXmlNode newChild)
        {
            Node.AppendChild(((XmlNode)newChild).Node);
            return newChild;
        }
    }

    public sealed class XmlElement : XmlNode
    {
        internal XmlElement(global::System.Xml.XmlNode node) : base(node) { }
        public void SetAttribute(string attributeName, string attributeValue) { ((global::System.Xml.XmlElement)Node).SetAttribute(attributeName, attributeValue); }
        public string GetAttribute(string attributeName) { return ((global::System.Xml.XmlElement)Node).GetAttribute(attributeName); }
    }

    public sealed class XmlNodeList : IReadOnlyList<IXmlNode>
    {
        private readonly List<IXmlNode> nodes;
        internal XmlNodeList(IEnumerable<IXmlNode> nodes) { this.nodes = nodes.ToList(); }
        public IXmlNode this[int index] { get { return nodes[index]; } }
        public int Count { get { return nodes.Count; } }
        public IEnumerator<IXmlNode> GetEnumerator() { return nodes.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public sealed class XmlDocument
    {
        private readonly global::System.Xml.XmlDocument document = new global::System.Xml.XmlDocument();

        public void LoadXml(string xml) { document.LoadXml(xml); }
        public string GetXml() { return document.OuterXml; }
        public IXmlNode CreateTextNode(string data) { return new XmlNode(document.CreateTextNode(data)); }

        public XmlNodeList GetElementsByTagName(string tagName)
        {
            return new XmlNodeList(document.GetElementsByTagName(tagName).Cast<global::System.Xml.XmlNode>().Select(XmlNode.Wrap));
        }
    }
}
