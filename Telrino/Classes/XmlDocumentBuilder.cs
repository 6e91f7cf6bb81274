using System;
using System.Collections.Specialized;
using System.Xml;
using System.Xml.Schema;

namespace Telrino.Classes
{
    /// <summary>
    /// Although XML is easy to write no one wants to write/format it manually using a StringBuilder. 
    /// By means of a set of .Add ( xpath, value ) methods it has become possible to separate XML structure from the syntax and shield the code 
    /// from being polluted by tags, angle brackets, xpaths (!) etc.
    /// 
    /// # Calls can be serial or theorhetically random provided that the order of .Add methods remains correct.
    /// # XML declaration is added automatically. It is on as far as 1.0 and utf-8 cannot be changed through .Add().
    /// </summary>
    internal class XmlDocumentBuilder
    {
        #region Nested Classes
        /// <summary>
        /// Entries keep insertion order. Build pairs each key with its value by the same running
        /// index.
        /// </summary>
        private class XmlNodeValueCollection : NameObjectCollectionBase
        {
            public XmlNodeValueCollection() : base() { }

            public object this[int index]
            {
                get { return this.BaseGet(index); }
            }

            public string[] AllKeys
            {
                get
                {
                    return this.BaseGetAllKeys();
                }
            }

            public void Add(string key, object nodeValue)
            {
                this.BaseAdd(key, nodeValue);
            }

            public void Clear()
            {
                this.BaseClear();
            }
        }
        #endregion

        #region Class Members
        private XmlDocument _doc;
        private XmlNodeValueCollection _nodeValueCollection;
        #endregion

        #region Constructor
        public XmlDocumentBuilder()
        {
            _doc = new XmlDocument();
            _nodeValueCollection = new XmlNodeValueCollection();
        }

        public XmlDocumentBuilder(XmlDocument doc)
        {
            _doc = doc;
            _nodeValueCollection = new XmlNodeValueCollection();
        }
        #endregion

        #region Class Properties
        public XmlDocument Document
        {
            get { return _doc; }
            set { _doc = value; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Adds node to the XML
        /// </summary>
        /// <param name="xpath">Path to the node. Node names are separated with slash '/'.</param> 
        public void AddElement(string xpath)
        {
            _nodeValueCollection.Add(xpath, null);
        }

        /// <summary>
        /// Adds node and the node value to the XML
        /// </summary>
        /// <param name="xpath">Path to the node. Node names are separated with slash '/'.</param>
        /// <param name="val">Node value.</param>
        public void AddElement(string xpath, string val)
        {
            _nodeValueCollection.Add(xpath, val);
        }

        /// <summary>
        /// Adds attribute node to the XML
        /// </summary>
        /// <param name="xpath">Path to the attribute node. Use at sign '@' to signify the attribute node and node names are separated with slash or combination '/@'.</param>
        /// <param name="val">Node value.</param>
        public void AddAttribute(string xpath, string val)
        {
            int posAttributeSign = xpath.LastIndexOf('@');
            int posDivisionSign = xpath.LastIndexOf('/');

            int parentNodeLastChar = posAttributeSign;

            if (posDivisionSign == posAttributeSign - 1)
                parentNodeLastChar = posAttributeSign - 1;

            // For "/a/b/@c", '@' is at 5 and '/' at 4, so the parent is "/a/b" and the attribute
            // is "@c".
            string parentNode = xpath.Substring(0, parentNodeLastChar);
            string attributeNode = xpath.Substring(posAttributeSign);

            // Stored as { "@name", value } on the parent path, so AddValue tells it from element
            // text.
            this._nodeValueCollection.Add(parentNode, new string[] { attributeNode, val });
        }

        /// <summary>
        /// Adds CDATA node to the XML
        /// </summary>
        /// <param name="xpath">Path to the CDATA node. Node names are separated with slash '/'.</param>
        /// <param name="val">CDATA node value.</param>
        public void AddCDataElement(string xpath, string val)
        {
            _nodeValueCollection.Add(xpath, _doc.CreateCDataSection(val));
        }

        /// <summary>
        /// Adds node with boolean value to the XML. If the value is false then empty value is assigned to the node.
        /// </summary>
        /// <param name="xpath">Path to the node. Node names are separated with slash '/'.</param>
        /// <param name="val">Node value.</param>
        public void AddNullableElement(string xpath, bool val)
        {
            // False stores an empty string, so the element is still created, only empty.
            _nodeValueCollection.Add(xpath, (val ? "1" : string.Empty));
        }

        /// <summary>
        /// Adds node with integer value to the XML. If zero is passed as a node value then node is added without the value.
        /// </summary>
        /// <param name="xpath">Path to the node. Node names are separated with slash '/'.</param>
        /// <param name="val">Node value.</param>
        public void AddNullableElement(string xpath, int val)
        {
            _nodeValueCollection.Add(xpath, (val > 0 ? Convert.ToString(val) : string.Empty));
        }

        /// <summary>
        /// Adds node with float value to the XML. If zero is passed as a node value then node is added without the value.
        /// </summary>
        /// <param name="xpath">Path to the node. Node names are separated with slash '/'.</param>
        /// <param name="val">Node value.</param>
        public void AddNullableElement(string xpath, double val)
        {
            // Formats with two decimals in the current culture, so 2.5 becomes "2.50" or "2,50".
            // Zero and negative values give an empty element.
            _nodeValueCollection.Add(xpath, (val > 0 ? val.ToString("0.00") : string.Empty));
        }

        /// <summary>
        /// Builds all defined nodes into the XML document
        /// </summary>
        public void Build()
        {
            int index = 0;
            XmlNode node;
            string[] parts;
            int i;
            string element;

            foreach (string xpath in _nodeValueCollection.AllKeys)
            {
                node = _doc;
                parts = xpath.TrimStart('/').Split('/');
                for (i = 0; i < parts.Length; i++)
                {
                    element = parts[i];
                    // The step is first looked up as a relative XPath, so an existing element,
                    // including one matching a predicate, is reused.
                    if (node.SelectSingleNode(element) == null)
                    {
                        // A step with a predicate, such as add[@key='k'], is created as a bare add
                        // element. The predicate's attribute is not added, so a later lookup with
                        // the same path will not find it.
                        if (element.EndsWith("]"))
                            element = element.Substring(0, element.IndexOf("["));
                        node = node.AppendChild(_doc.CreateElement(element));
                    }
                    else
                        node = node.SelectSingleNode(element);
                    // Only the last step of the path receives the value. Intermediate elements
                    // stay empty.
                    if (i == (parts.Length - 1))
                        AddValue(node, _nodeValueCollection[index]);
                }
                index++;
            }
            // The declaration is added only when the document does not already begin with one.
            if (_doc.FirstChild.NodeType != XmlNodeType.XmlDeclaration)
                _doc.InsertBefore(_doc.CreateXmlDeclaration("1.0", "utf-8", null), _doc.DocumentElement);
            // Clearing lets the builder be reused without applying the same nodes again.
            _nodeValueCollection.Clear();
        }
        #endregion

        #region Private Methods
        private void AddValue(XmlNode node, object val)
        {
            if (val == null)
                return;
            if (val is XmlCDataSection)
                node.AppendChild((XmlCDataSection)val);
            else
            {
                string value = Convert.ToString(val);
                if (val is string[])
                {
                    // An attribute from AddAttribute: its "@name" and its whole value.
                    string[] strTemp = (string[])val;
                    if (strTemp[0] == "@xsi:nil")
                    {
                        string nmsp = "http://www.w3.org/2001/XMLSchema-instance";

                        // The xsi namespace is declared once on the root element and reused by
                        // later nil attributes.
                        if (_doc.DocumentElement.Attributes["xmlns:xsi"] == null)
                        {
                            XmlSchema schema = new XmlSchema();
                            schema.Namespaces.Add("xsi", nmsp);
                            _doc.Schemas.Add(schema);
                            XmlElement el = _doc.DocumentElement;
                            el.SetAttribute("xmlns:xsi", nmsp);
                        }

                        XmlAttribute attribXmlns_xsi = _doc.CreateAttribute("xsi", "nil", nmsp);
                        attribXmlns_xsi.Value = "true";
                        node.Attributes.Append(attribXmlns_xsi);
                    }
                    else
                    {
                        XmlAttribute attr = _doc.CreateAttribute(strTemp[0].Remove(0, 1));
                        attr.InnerText = strTemp[1];
                        node.Attributes.Append(attr);
                    }
                }
                else
                    node.InnerText = value;
            }
        }
        #endregion
    }
}
