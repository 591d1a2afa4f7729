using System;
using System.Xml;

namespace CertStore
{
	/// <summary>
	/// The XML reader of the SOAP layer. System.Xml parses the text; the elements are kept as NavigatorNodes,
	/// whose paths (/a/b/[2], name[@attr='v'], last(), ..) select the current element.
	/// </summary>
	internal class SoapReader : IConfigSource
	{
		// attributes (XmlAttribute) of the current element
		public ObjectList currentAttributes = new ObjectList();
		private ObjectList namespaces = new ObjectList();
		private ObjectList elements = new ObjectList();
		private NavigatorNode root;
		private NavigatorNode current;
		private bool buildDom = true;
		private bool cacheContent = true;
		private bool preserveWhitespace = false;
		private bool ignoreBadAttributePrefixes = false;
		private bool ignoreBadElementPrefixes = false;

		public SoapReader(object owner, object context) : base(context)
		{
			Reset();
		}

		public void SetBuildDom(bool value)
		{
			buildDom = value;
		}

		public void SetCacheContent(bool value)
		{
			cacheContent = value;
		}

		public void LoadXml(string xml)
		{
			// Reset comes first, so a load that fails leaves no document behind.
			Reset();
			XmlDocument document = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched.
			document.XmlResolver = null;
			// This is read at load time, so a PreserveWhitespace change takes effect on the next
			// LoadXml.
			document.PreserveWhitespace = preserveWhitespace;
			try
			{
				document.LoadXml(xml == null ? Empty : xml);
			}
			catch (XmlException e)
			{
				throw new CertException(201, "Invalid XML: " + e.Message);
			}
			root = Add(null, document.DocumentElement, 0);
			Select(root);
		}

		private NavigatorNode Add(NavigatorNode parent, XmlElement element, int depth)
		{
			ObjectList declarations = new ObjectList();
			ObjectList attributes = new ObjectList();
			foreach (System.Xml.XmlAttribute attribute in element.Attributes)
			{
				if (attribute.Prefix == "xmlns")
				{
					NamespaceDeclaration declaration = new NamespaceDeclaration(attribute.Value, attribute.LocalName);
					declarations.Add(declaration);
					bool known = false;
					foreach (NamespaceDeclaration other in namespaces)
						known |= other.GetPrefix() == attribute.LocalName;
					if (!known)
						namespaces.Add(declaration);
				}
				else if (attribute.Name != "xmlns")
				{
					attributes.Add(new XmlAttribute(attribute.LocalName, attribute.NamespaceURI, attribute.Prefix, attribute.Value));
				}
			}
			// The index is taken before the element is added, so it points at that element in
			// elements, which GetOuterXml relies on. Parents get lower indexes than their
			// children.
			NavigatorNode node = new NavigatorNode(parent, new Endpoint(element.Prefix, element.LocalName, element.NamespaceURI, element.Name), declarations, attributes, elements.Count, depth);
			elements.Add(element);
			foreach (XmlNode child in element.ChildNodes)
			{
				if (child is XmlElement)
					node.AppendChild(Add(node, (XmlElement)child, depth + 1));
				else if (child is XmlCharacterData && !(child is XmlComment))
					node.Buffer.Append(child.Value);
			}
			return node;
		}

		private void Select(NavigatorNode node)
		{
			current = node;
			currentAttributes = node.Attributes;
		}

		// Absolute paths start at the document element ("/" selects it); others at the current element.
		private NavigatorNode Find(string path)
		{
			if (root == null || path == null)
				return null;
			bool absolute = path.StartsWith("/");
			PathExpression expression = new PathExpression(path, "/");
			// With no steps, an absolute path selects the document element and a relative one the
			// current element.
			if (!expression.HasMoreTokens())
				return absolute ? root : current;
			return absolute ? root.Navigate(expression, true) : current.Navigate(expression, false);
		}

		public bool HasXPath(string path)
		{
			return Find(path) != null;
		}

		public void SetXPath(string path)
		{
			NavigatorNode node = Find(path);
			if (node == null)
				throw new CertException(203, "XPath not found: " + path);
			Select(node);
		}

		// text of the current element
		public string GetXText()
		{
			return current.Buffer.GetText();
		}

		// qualified name of the current element
		public string GetElementName()
		{
			return current.GetLocation();
		}

		// number of child elements
		public int GetChildCount()
		{
			return current.GetChildCount();
		}

		public ObjectList GetChildren()
		{
			return current.GetChildren();
		}

		// attribute value, or "" when the current element has no such attribute
		public string GetAttribute(string name)
		{
			for (int i = 0; i < currentAttributes.GetCount(); i++)
			{
				XmlAttribute attribute = (XmlAttribute)currentAttributes.GetItem(i);
				if (attribute.MatchesName(name))
					return attribute.GetValue();
			}
			return Empty;
		}

		public int GetAttributeCount()
		{
			return currentAttributes.GetCount();
		}

		// attribute name, with its prefix
		public string GetAttributeName(int index)
		{
			XmlAttribute attribute = (XmlAttribute)currentAttributes.GetItem(index);
			return attribute.GetPrefix().Length > 0 ? attribute.GetPrefix() + ":" + attribute.GetLocalName() : attribute.GetLocalName();
		}

		public string GetAttributeValue(int index)
		{
			return ((XmlAttribute)currentAttributes.GetItem(index)).GetValue();
		}

		// markup of the current element
		public string GetOuterXml()
		{
			return root == null ? Empty : ((XmlElement)elements.GetItem(current.Index)).OuterXml;
		}

		// namespace declarations of the document, one per prefix
		public int GetNamespaceCount()
		{
			return namespaces.GetCount();
		}

		public NamespaceDeclaration GetNamespace(int index)
		{
			return (NamespaceDeclaration)namespaces.GetItem(index);
		}

		public ObjectList GetNamespaces()
		{
			return namespaces;
		}

		// drop the document
		public void Reset()
		{
			root = null;
			namespaces.Clear();
			elements.Clear();
			// An empty placeholder stays selected, so current is never null.
			Select(new NavigatorNode());
		}

		protected internal override string GetConfig(IRequestOptions option)
		{
			if (option.Matches("IgnoreBadAttributePrefixes"))
			{
				if (option.IsGet())
					return ignoreBadAttributePrefixes ? "-1" : "0";
				ignoreBadAttributePrefixes = option.GetBool();
			}
			else if (option.Matches("IgnoreBadElementPrefixes"))
			{
				if (option.IsGet())
					return ignoreBadElementPrefixes ? "-1" : "0";
				ignoreBadElementPrefixes = option.GetBool();
			}
			else if (option.Matches("CacheContent"))
			{
				if (option.IsGet())
					return cacheContent ? "-1" : "0";
				cacheContent = option.GetBool();
			}
			else if (option.Matches("PreserveWhitespace"))
			{
				if (option.IsGet())
					return preserveWhitespace ? "-1" : "0";
				preserveWhitespace = option.GetBool();
			}
			else
			{
				return base.GetConfig(option);
			}
			return Empty;
		}
	}
}
