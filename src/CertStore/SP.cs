/*
 * Builds SOAP request envelopes, sends them through the inherited HTTP client, and reads the reply
 * back for inspection. SoapEnvelopeBuilder collects a method name, a method URI and a list of
 * SoapParameter entries, and serializes them into an envelope. After the exchange, its SoapReader
 * parses the reply, and either a Fault is reported or the children of the first Body element
 * become the new parameter list. NavigatorNode is an element tree whose nodes are named by an
 * Endpoint and carry XmlAttribute and NamespaceDeclaration lists; it is walked with a small path
 * syntax of names, ".", "..", "*" and bracketed predicates. Every action except 0 runs under a
 * lock with a busy flag, so one instance runs one such action at a time.
 */
namespace CertStore {
    using System;

    /// <summary>
    /// Holds one node name in several forms. A lookup succeeds when the name equals any of these
    /// forms, ignoring case.
    /// </summary>
    internal sealed class Endpoint {
        public string Path;
        public string Scheme;
        public string Base;
        public string Absolute;

        public Endpoint() {
            this.Path = "";
            this.Scheme = "";
            this.Base = "";
            this.Absolute = "";
        }

        /// <summary>
        /// With only a path, the path is also the absolute form and Base stays empty, so Combine
        /// returns the path unchanged.
        /// </summary>
        public Endpoint(string path) {
            this.Path = path;
            this.Scheme = "";
            this.Base = "";
            this.Absolute = path;
        }

        public Endpoint(string scheme, string path, string basePath, string absolute) {
            this.Path = path;
            this.Scheme = scheme;
            this.Base = basePath;
            this.Absolute = absolute;
        }

        /// <summary>
        /// Inserts a single "/" only when Base is non-empty and has no trailing slash. Example:
        /// Base "urn:a" with Path "x" gives "urn:a/x", Base "urn:a/" gives the same, and an empty
        /// Base gives "x".
        /// </summary>
        public string Combine() {
            string result = this.Path;
            if (this.Base.Length > 0 && !this.Base.EndsWith("/")) {
                result = "/" + result;
            }
            result = this.Base + result;
            return result;
        }

        /// <summary>
        /// Compares case-insensitively against the absolute form, the bare path and the joined
        /// Base+Path. Through MatchesStep this is how a navigation step is tested, including a step
        /// whose prefix Navigate has replaced with a namespace URI.
        /// </summary>
        public bool Matches(string name) {
            return CertUtil.EqualsIgnoreCase(this.Absolute, name) || CertUtil.EqualsIgnoreCase(this.Path, name) || CertUtil.EqualsIgnoreCase(name, this.Combine());
        }
    }

    internal sealed class XmlAttribute : IXmlItem {
        internal string LocalName;
        internal string NamespaceUri;
        internal string Prefix;
        internal string Value;

        public XmlAttribute(string localName, string namespaceUri, string prefix, string value) {
            this.LocalName = localName;
            this.NamespaceUri = namespaceUri;
            this.Prefix = prefix;
            this.Value = value;
        }

        public XmlAttribute() {
            this.LocalName = "";
            this.NamespaceUri = "";
            this.Prefix = "";
            this.Value = "";
        }

        public string GetLocalName() {
            return this.LocalName;
        }

        public string GetPrefix() {
            return this.Prefix;
        }

        public string GetValue() {
            return this.Value;
        }

        /// <summary>
        /// A colon after the first character marks a qualified name, which must equal
        /// "Prefix:LocalName". Any other name is compared with the local name alone, so "id"
        /// matches whatever the prefix is. A leading colon (index 0) counts as unqualified. The
        /// comparison is case-sensitive.
        /// </summary>
        public bool MatchesName(string name) {
            if (name.IndexOf(":") > 0) {
                return name.Equals(this.Prefix + ":" + this.LocalName);
            }
            return name.Equals(this.LocalName);
        }

        /// <summary>
        /// A string is compared by name through MatchesName. Another attribute is equal when the
        /// namespace URI and the local name match, whatever its prefix and value. Any other object
        /// falls back to reference equality.
        /// </summary>
        public override bool Equals(object other) {
            if (other is string) {
                return this.MatchesName((string)other);
            }
            if (other is XmlAttribute) {
                XmlAttribute attribute = (XmlAttribute)other;
                return this.NamespaceUri.Equals(attribute.NamespaceUri) && this.LocalName.Equals(attribute.LocalName);
            }
            return base.Equals(other);
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>
        /// Writes prefix:name="value", switching to single quotes when the value contains a double
        /// quote. Example: the value say "hi" produces name='say "hi"'. The value text itself is
        /// written unchanged.
        /// </summary>
        public override string ToString() {
            RequestBuilder builder = new RequestBuilder();
            if (this.Prefix.Length > 0) {
                builder.Append(this.Prefix + ":");
            }
            char quote = this.Value.IndexOf("\"") >= 0 ? '\'' : '"';
            builder.Append(string.Concat(this.LocalName, "=", quote, this.Value, quote));
            return builder.GetText();
        }

        /// <summary>
        /// MemberwiseClone copies the fields shallowly; all of them are strings.
        /// </summary>
        public override object Clone() {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// Pairs a namespace URI with the prefix declared for it.
    /// </summary>
    internal sealed class NamespaceDeclaration : IXmlItem {
        private string uri;
        private string prefix;

        public NamespaceDeclaration() : this("", "") {
        }

        public NamespaceDeclaration(string uri, string prefix) {
            this.uri = uri;
            this.prefix = prefix;
        }

        public string GetUri() {
            return this.uri;
        }

        public string GetPrefix() {
            return this.prefix;
        }

        /// <summary>
        /// In both branches a string counts as equal only when it equals the URI exactly, because
        /// the qualified branch adds the same prefix to both sides before comparing.
        /// </summary>
        public override bool Equals(object other) {
            if (other is string) {
                string name = (string)other;
                if (name.IndexOf(":") > 0) {
                    return (this.prefix + ":" + name).Equals(this.prefix + ":" + this.uri);
                }
                return name.Equals(this.uri);
            }
            return base.Equals(other);
        }

        public override int GetHashCode() {
            return base.GetHashCode();
        }

        /// <summary>
        /// Produces xmlns:prefix="uri", or a bare xmlns="uri" when the stored prefix is "xmlns".
        /// The URI is inserted unescaped.
        /// </summary>
        public override string ToString() {
            RequestBuilder builder = new RequestBuilder();
            builder.Append("xmlns");
            if (!this.prefix.Equals("xmlns")) {
                builder.Append(":" + this.prefix);
            }
            builder.Append("=\"" + this.uri + "\"");
            return builder.GetText();
        }

        public override object Clone() {
            return MemberwiseClone();
        }

        /// <summary>
        /// Case-insensitive URI test; GetTransferLog uses it to avoid declaring the envelope
        /// namespace twice.
        /// </summary>
        public bool MatchesUri(string uri) {
            return CertUtil.EqualsIgnoreCase(this.uri, uri);
        }
    }

    /// <summary>
    /// An element in a navigable tree. Children form a doubly linked list bounded by firstChild and
    /// lastChild, and childCount tracks its length. This lets predicates walk forward for positions
    /// and backward for last().
    /// </summary>
    internal sealed class NavigatorNode : IXmlItem {
        internal RequestBuilder Buffer = new RequestBuilder(16);
        private NavigatorNode parent;
        private NavigatorNode previous;
        private NavigatorNode next;
        private NavigatorNode firstChild;
        private NavigatorNode lastChild;
        internal ObjectList Attributes;
        internal ObjectList Namespaces;
        internal int Index;
        internal int StartIndex;
        internal int Depth;
        internal int EndIndex;
        private int childCount;
        private bool isRoot;
        private Endpoint endpoint;

        /// <summary>
        /// Root constructor: empty attribute and namespace lists and an Endpoint of empty strings,
        /// so the root's location is "".
        /// </summary>
        public NavigatorNode() {
            Attributes = new ObjectList();
            Namespaces = new ObjectList();
            endpoint = new Endpoint();
            isRoot = true;
        }

        /// <summary>
        /// Stores the given lists by reference without copying them. The node is not linked into
        /// the parent's child list until AppendChild is called.
        /// </summary>
        internal NavigatorNode(NavigatorNode parent, Endpoint endpoint, ObjectList namespaces, ObjectList attributes, int index, int depth) {
            this.parent = parent;
            this.endpoint = endpoint;
            isRoot = false;
            Namespaces = namespaces;
            Attributes = attributes;
            Index = index;
            Depth = depth;
        }

        public string GetLocation() {
            return endpoint.Absolute;
        }

        /// <summary>
        /// Recurses to the top, and every level, the root included, adds "/" plus its location.
        /// Example: a root with location "" and a child "a" gives "/" and then "//a".
        /// </summary>
        public string GetPath() {
            string path = "";
            if (this.parent != null) {
                path = this.parent.GetPath();
            }
            return path + "/" + this.GetLocation();
        }

        public NavigatorNode GetParent() {
            return this.parent;
        }

        public int GetChildCount() {
            return childCount;
        }

        /// <summary>
        /// Returns a fresh list in document order, so later AppendChild calls do not change a list
        /// already returned.
        /// </summary>
        public ObjectList GetChildren() {
            ObjectList children = new ObjectList(childCount);
            for (NavigatorNode child = this.firstChild; child != null; child = child.next) {
                children.Add(child);
            }
            return children;
        }

        /// <summary>
        /// Searches this node's declarations in order, then each ancestor's. A declaration matches
        /// when either its prefix or its URI equals the argument, so passing an already declared
        /// URI returns that URI. Returns "" when nothing matches all the way up.
        /// </summary>
        public string ResolvePrefix(string prefix) {
            for (int i = 0; i < Namespaces.GetCount(); i++) {
                NamespaceDeclaration declaration = (NamespaceDeclaration)Namespaces.GetItem(i);
                if (declaration.GetPrefix().Equals(prefix) || declaration.GetUri().Equals(prefix)) {
                    return declaration.GetUri();
                }
            }
            return this.parent != null ? this.parent.ResolvePrefix(prefix) : "";
        }

        /// <summary>
        /// Consumes one token per call and recurses with isRoot false while tokens remain, so a
        /// path is resolved one step at a time. When isRoot is true, the first step (name and
        /// predicate) tests this node itself, not its children. Any failed step returns null and
        /// ends the walk.
        /// </summary>
        public NavigatorNode Navigate(PathExpression expression, bool isRoot) {
            NavigatorNode result = null;
            string step = expression.NextToken();
            // "." keeps the current node; ".." moves to the parent, which is null at the top and
            // ends the walk.
            if (step.Equals(".")) {
                result = this;
            } else if (step.Equals("..")) {
                result = this.parent;
            } else {
                int start;
                int end = 0;
                string predicate = "";
                // Splits "name[predicate]" into a trimmed step and the trimmed text between the
                // brackets. Example: "item[2]" gives step "item" and predicate "2"; "[1]" gives an
                // empty step, which MatchesStep accepts for any node.
                if ((start = step.IndexOf("[")) > -1) {
                    end = step.IndexOf("]", start);
                    predicate = CertUtil.SubstringRange(step, start + 1, end).Trim();
                    step = CertUtil.SubstringRange(step, 0, start).Trim();
                }
                // A prefix that resolves to a URI is replaced by the URI plus "/", so the step can
                // equal Endpoint.Combine. Example: with "s" declared as "urn:x", "s:Body" becomes
                // "urn:x/Body". A prefix that does not resolve leaves the step as written.
                if ((start = step.IndexOf(":")) != -1 && this.ResolvePrefix(CertUtil.SubstringRange(step, 0, start).Trim()).Length > 0) {
                    string uri = this.ResolvePrefix(CertUtil.SubstringRange(step, 0, start).Trim());
                    if (uri.Length == 0) {
                        return null;
                    }
                    if (!uri.EndsWith("/")) {
                        uri += "/";
                    }
                    step = uri + CertUtil.SubstringFrom(step, start + 1).Trim();
                }
                // At the root, a first step that names a different node ends navigation.
                if (step.Length > 0 && isRoot && !this.MatchesStep(step)) {
                    return null;
                }
                // Predicates are applied only when children exist. On a childless root the
                // predicate is ignored. On a childless non-root node, the plain search below finds
                // nothing, and the step yields null.
                if (predicate.Length > 0 && this.firstChild != null) {
                    if (IsNumber(predicate)) {
                        int position = ParseNumber(predicate);
                        // The bound is checked against all children, not only the ones matching
                        // the step.
                        if (position < 1 || position > childCount) {
                            return null;
                        }
                        if (!isRoot) {
                            // Counts down on each matching child and stops when the count reaches
                            // zero. Example: with children a, b, a, the step "a[2]" returns the
                            // third child. When there are too few matches, the loop runs out and
                            // result is null.
                            for (result = this.firstChild; result != null; result = result.next) {
                                if (result.MatchesStep(step)) {
                                    position--;
                                }
                                if (position == 0) {
                                    break;
                                }
                            }
                        } else if (position != 1) {
                            return null;
                        }
                    } else if (predicate.StartsWith("@")) {
                        string attributeName = "";
                        string attributeValue = "";
                        // Parses "@name=value"; the "=" must follow at least one name character.
                        // Quotes of the kind found at the end are skipped at the start, and then
                        // trailing quotes are dropped. Example: "@id='7'" gives name "id" and
                        // value "7". Without "=", the value stays "", and HasAttribute then
                        // requires an attribute with an empty value.
                        if ((start = predicate.IndexOf("=", 1)) > 1) {
                            attributeName = CertUtil.SubstringRange(predicate, 1, start).Trim();
                            start++;
                            end = predicate.Length - 1;
                            char quote = predicate[end];
                            if (quote == '"' || quote == '\'') {
                                while (start < end && predicate[start] == quote) {
                                    start++;
                                }
                            }
                            quote = predicate[end];
                            if (quote == '"' || quote == '\'') {
                                while (end >= start && predicate[end] == quote) {
                                    end--;
                                }
                            }
                            attributeValue = CertUtil.SubstringRange(predicate, start, end + 1).Trim();
                        } else {
                            attributeName = CertUtil.SubstringFrom(predicate, 1).Trim();
                        }
                        if (!isRoot) {
                            for (result = this.firstChild; result != null; result = result.next) {
                                // Picks the first child whose name matches and which has the
                                // attribute with exactly that value.
                                if (result.MatchesStep(step) && result.HasAttribute(attributeName, attributeValue)) {
                                    break;
                                }
                            }
                        } else if (!this.HasAttribute(attributeName, attributeValue)) {
                            return null;
                        }
                    } else if (predicate.StartsWith("last()")) {
                        int offset = 0;
                        if ((start = predicate.IndexOf("-")) > -1) {
                            string number = CertUtil.SubstringFrom(predicate, start + 1).Trim();
                            if (!IsNumber(number)) {
                                return null;
                            }
                            offset = ParseNumber(number);
                        }
                        for (result = this.lastChild; result != null; result = result.previous) {
                            if (result.MatchesStep(step)) {
                                if (offset == 0) {
                                    break;
                                }
                                offset--;
                            }
                        }
                    } else {
                        return null;
                    }
                } else if (!isRoot) {
                    // A plain step selects the first matching child in document order.
                    for (result = this.firstChild; result != null; result = result.next) {
                        if (result.MatchesStep(step)) {
                            break;
                        }
                    }
                }
            }
            // At the root the result is always this node, replacing any child a predicate branch
            // above may have found.
            if (isRoot) {
                result = this;
            }
            if (expression.HasMoreTokens() && result != null) {
                return result.Navigate(expression, false);
            }
            return result;
        }

        public bool MatchesStep(string step) {
            // An empty step or "*" matches any node; otherwise the Endpoint comparison ignores
            // case.
            if (step.Length == 0 || step.Equals("*")) {
                return true;
            }
            return endpoint.Matches(step);
        }

        /// <summary>
        /// Returns true when every character is a digit. An empty string also passes, and
        /// ParseNumber turns it into 0.
        /// </summary>
        private static bool IsNumber(string text) {
            for (int i = 0; i < text.Length; i++) {
                if (!char.IsDigit(text[i])) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Builds the value digit by digit by subtracting the code of "0" (48). Example: "12" gives
        /// 1, then 1*10+2 = 12.
        /// </summary>
        private static int ParseNumber(string text) {
            int result = 0;
            for (int i = 0; i < text.Length; i++) {
                result = result * 10 + (text[i] - 48);
            }
            return result;
        }

        /// <summary>
        /// An optional "prefix:" in the name limits the search to attributes with that prefix;
        /// without one, any prefix is accepted. The local name and the value must match exactly,
        /// with case.
        /// </summary>
        public bool HasAttribute(string name, string value) {
            string prefix = "";
            int separator = name.IndexOf(":");
            if (separator >= 0) {
                prefix = CertUtil.SubstringRange(name, 0, separator);
                name = CertUtil.SubstringFrom(name, separator + 1);
            }
            for (int i = 0; i < Attributes.GetCount(); i++) {
                XmlAttribute attribute = (XmlAttribute)Attributes.GetItem(i);
                if (prefix.Length <= 0 || attribute.GetPrefix().Equals(prefix)) {
                    if (attribute.GetLocalName().Equals(name) && attribute.GetValue().Equals(value)) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Reassigns the parent and links the child after the current last child.
        /// </summary>
        public void AppendChild(NavigatorNode child) {
            child.parent = this;
            this.InsertAfter(this.lastChild, child);
        }

        /// <summary>
        /// Increments the count first. When the list is non-empty and an anchor is given, the node
        /// is spliced in after the anchor, and lastChild moves when the anchor was the last node.
        /// An empty list or a null anchor sends the node to the front through Prepend.
        /// </summary>
        private void InsertAfter(NavigatorNode after, NavigatorNode node) {
            childCount++;
            if (this.firstChild != null && this.lastChild != null && after != null) {
                NavigatorNode following = after.next;
                after.next = node;
                node.previous = after;
                node.next = following;
                if (following == null) {
                    this.lastChild = node;
                }
            } else {
                this.Prepend(node);
            }
        }

        /// <summary>
        /// In an empty list the node becomes both ends, with its links cleared. Otherwise it is
        /// placed before the current first child.
        /// </summary>
        private void Prepend(NavigatorNode node) {
            if (this.firstChild == null) {
                this.lastChild = node;
                this.firstChild = node;
                node.next = null;
                node.previous = null;
            } else {
                node.next = this.firstChild;
                this.firstChild.previous = node;
                this.firstChild = node;
            }
        }

        /// <summary>
        /// MemberwiseClone is shallow. The clone shares its parent, siblings, children and its
        /// attribute and namespace lists with the original.
        /// </summary>
        public override object Clone() {
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// Serializes a SOAP call from the method name, method URI and parameters, sends it through the
    /// inherited HTTP client, and parses the reply with its SoapReader. It also forwards transport
    /// events to the owner when the owner is a SoapEventSink.
    /// </summary>
    internal class SoapEnvelopeBuilder : HttpRequestClient {
        private static string DefaultEnvelopePrefix = "SOAP-ENV";
        private static string Soap11EnvelopeNamespace = "http://schemas.xmlsoap.org/soap/envelope/";
        private static string Soap12EnvelopeNamespace = "http://www.w3.org/2003/05/soap-envelope";
        private static string SoapEncodingNamespace = "http://schemas.xmlsoap.org/soap/encoding/";

        /// <summary>
        /// Non-zero while PerformAction runs a request action; read and written only under
        /// lockObject.
        /// </summary>
        private int currentAction = 0;
        /// <summary>
        /// 0 escapes element text, 1 returns text raw, and 2 returns element markup in IsIdle. The
        /// same value chooses what gets escaped in GetTransferLog.
        /// </summary>
        private int bodyFormat = 2;
        private string encodingStyle = SoapEncodingNamespace;
        private string header = "";
        private string methodName = "";
        private string methodUri = "";
        private string soapAction = "";
        private string requestPacket = "";
        /// <summary>
        /// 1 selects the SOAP 1.2 namespace, content type and fault paths. 0 selects SOAP 1.1
        /// together with the SOAPAction header.
        /// </summary>
        private int soapVersion = 0;
        /// <summary>
        /// Holds the outgoing parameters before a send and the parameters parsed from the reply
        /// afterward. In each SoapParameter, the second slot holds element content and the third
        /// holds attribute text.
        /// </summary>
        private ObjectList parameters = new ObjectList();
        private string methodNamespacePrefix = "m";
        private string encodingStylePrefix = "encodingStyle";
        private string methodAttributes = IConfigSource.Empty;
        protected internal SoapReader reader = null;
        private SoapEventSink events = null;

        /// <summary>
        /// Captures the owner as the event sink when it is one, and sets a zero transferred-data
        /// limit. The reader is set to cache content and build a DOM so that later XPath calls can
        /// navigate the reply. A CertException during this setup is swallowed.
        /// </summary>
        public SoapEnvelopeBuilder(object owner, object context) : base(owner, context) {
            if (owner is SoapEventSink) {
                events = (SoapEventSink)owner;
            }
            this.SetTransferredDataLimit(0L);
            reader = new SoapReader(null, context);
            try {
                reader.SetCacheContent(true);
                reader.SetBuildDom(true);
                this.SetParameterCount(0);
            } catch (CertException) {
            }
            this.SetAuthenticateAfterHeader(false);
        }

        /// <summary>
        /// Disposes the reader before letting the base release its own resources.
        /// </summary>
        public override void Dispose(bool disposing) {
            if (reader != null) reader.Dispose();
            base.Dispose(disposing);
        }

        public string GetSoapRequest() {
            return requestPacket;
        }

        /// <summary>
        /// Reader options are delegated to the reader. Both namespace prefixes and MethodAttributes
        /// can be read or set, while XSubTree and RequestPacket can only be read. Everything else
        /// goes to the base. A set returns the empty value.
        /// </summary>
        protected internal override string GetConfig(IRequestOptions option) {
            if (option.Matches("IgnoreBadAttributePrefixes") || option.Matches("IgnoreBadElementPrefixes") || option.Matches("CacheContent") || option.Matches("PreserveWhitespace")) {
                return reader.GetConfig(option);
            }
            if (option.Matches("MethodNamespacePrefix")) {
                if (option.IsGet()) {
                    return methodNamespacePrefix;
                }
                methodNamespacePrefix = option.GetValue();
            } else if (option.Matches("EncodingStyleNamespacePrefix")) {
                if (option.IsGet()) {
                    return encodingStylePrefix;
                }
                encodingStylePrefix = option.GetValue();
            } else {
                if (option.Matches("XSubTree") && option.IsGet()) {
                    return this.GetXSubTree();
                }
                if (option.Matches("RequestPacket") && option.IsGet()) {
                    return this.GetSoapRequest();
                }
                if (option.Matches("MethodAttributes")) {
                    if (option.IsGet()) {
                        return methodAttributes;
                    }
                    methodAttributes = option.GetValue();
                } else {
                    return base.GetConfig(option);
                }
            }
            return IConfigSource.Empty;
        }

        /// <summary>
        /// Action 0 only runs ProcessPending and skips the busy check.
        /// </summary>
        public void UseEncodedBody() {
            this.ExecuteStep(0);
        }

        /// <summary>
        /// Action 2 clears the upload data, the reader state and the parameters, then runs base
        /// action 4.
        /// </summary>
        public void ResetSoap() {
            this.ExecuteStep(2);
        }

        /// <summary>
        /// Action 1 builds the envelope, sends it and parses the reply.
        /// </summary>
        public void UseRawBody() {
            this.ExecuteStep(1);
        }

        /// <summary>
        /// The value becomes the element content of the new parameter.
        /// </summary>
        public void SetXmlValue(string name, string value) {
            parameters.Add(new SoapParameter(name, value));
        }

        public void SetSoapAction(string action) {
            this.soapAction = action != null ? action : IConfigSource.Empty;
        }

        /// <summary>
        /// Whenever the name or the URI is non-empty, soapAction is rebuilt as "uri#name",
        /// overwriting any value given to SetSoapAction; call SetSoapAction afterward to keep a
        /// custom action. Example: "urn:calc" and "Add" give "urn:calc#Add"; a name alone gives
        /// "#Add".
        /// </summary>
        public void SetMethodName(string name) {
            methodName = name != null ? name : IConfigSource.Empty;
            if (methodUri.Length > 0 || methodName.Length > 0) {
                this.soapAction = methodUri + "#" + methodName;
            }
        }

        public void SetMethodUri(string uri) {
            methodUri = uri != null ? uri : IConfigSource.Empty;
            if (methodUri.Length > 0 || methodName.Length > 0) {
                this.soapAction = methodUri + "#" + methodName;
            }
        }

        public int GetSoapVersion() {
            return soapVersion;
        }

        public string GetXSubTree() {
            return reader.GetOuterXml();
        }

        public ObjectList GetNamespaceDeclarations() {
            return reader.GetNamespaces();
        }

        /// <summary>
        /// Rejects a negative count with error 202; otherwise truncates the list, and 0 clears it.
        /// </summary>
        private void SetParameterCount(int count) {
            if (count < 0) {
                throw new CertException(202, "SOAPParamCount must be greater than or equal to 0.");
            }
            parameters.Truncate(count);
        }

        public void AddParameterEntry(SoapParameter parameter) {
            parameters.Add(parameter);
        }

        /// <summary>
        /// Decodes the received bytes as UTF-8, falling back to the base upload data when nothing
        /// was received.
        /// </summary>
        public string GetSoapResponse() {
            byte[] data = this.GetTransferredData();
            return CertUtil.GetUtf8String(data.Length != 0 ? data : base.GetUploadData());
        }

        public void SetBodyFormat(int format) {
            bodyFormat = format;
        }

        public int GetXChildCount() {
            return reader.GetChildren().GetCount();
        }

        public bool HasXPath(string path) {
            return reader.HasXPath(path);
        }

        public void SetXPath(string path) {
            reader.SetXPath(path);
        }

        /// <summary>
        /// Returns the reader's current element according to bodyFormat: escaped text (quotes kept)
        /// for 0, raw text for 1, full element markup for 2, and "" for any other value.
        /// </summary>
        public string IsIdle() {
            string value = "";
            switch (bodyFormat) {
                case 0:
                    value = EscapeXml(reader.GetXText(), false);
                    break;
                case 1:
                    value = reader.GetXText();
                    break;
                case 2:
                    value = this.GetProxySettings();
                    break;
            }
            return value;
        }

        public string GetXAttr(string prefix) {
            return reader.GetAttribute(prefix);
        }

        public int GetXAttrCount() {
            return reader.GetAttributeCount();
        }

        public string GetNodeName(int index) {
            return reader.GetAttributeName(index);
        }

        public string GetNodeValue(int index) {
            return reader.GetAttributeValue(index);
        }

        /// <summary>
        /// Wraps the current text in start and end tags, or returns an empty-element tag when there
        /// is no text. The text is not escaped.
        /// </summary>
        public string GetProxySettings() {
            if (reader.GetXText().Length > 0) {
                return "<" + reader.GetElementName() + ">" + reader.GetXText() + "</" + reader.GetElementName() + ">";
            }
            return "<" + reader.GetElementName() + "/>";
        }

        /// <summary>
        /// Returns the envelope namespace URI for the current SOAP version; it is also used to find
        /// the envelope prefix.
        /// </summary>
        public string GetUploadData() {
            if (this.GetSoapVersion() == 1) {
                return Soap12EnvelopeNamespace;
            }
            return Soap11EnvelopeNamespace;
        }

        /// <summary>
        /// SOAP 1.2 carries the action inside the content type, while SOAP 1.1 sends it in the
        /// SOAPAction header from AppendExtraHeaders.
        /// </summary>
        public string GetSoapContentType() {
            if (this.GetSoapVersion() == 1) {
                return "application/soap+xml; action=\"" + this.soapAction + "\";charset=UTF-8";
            }
            return "text/xml;charset=UTF-8";
        }

        public void ExecuteStep(int action) {
            this.PerformAction(action);
        }

        /// <summary>
        /// Replaces &lt;, &gt; and &amp;, and also " when escapeQuotes is set. Apostrophes pass
        /// through unchanged. Example: "a&lt;b" becomes "a&amp;lt;b".
        /// </summary>
        private static string EscapeXml(string text, bool escapeQuotes) {
            RequestBuilder builder = new RequestBuilder();
            for (int i = 0; i < text.Length; i++) {
                char c = text[i];
                switch (c) {
                    case '<':
                        builder.Append("&lt;");
                        break;
                    case '>':
                        builder.Append("&gt;");
                        break;
                    case '&':
                        builder.Append("&amp;");
                        break;
                    case '"':
                        if (escapeQuotes) {
                            builder.Append("&quot;");
                        } else {
                            builder.Append(c);
                        }
                        break;
                    default:
                        builder.Append(c);
                        break;
                }
            }
            return builder.GetText();
        }

        /// <summary>
        /// Action 0 bypasses the lock. Any other action first claims the busy flag, so a second
        /// concurrent call fails with error 168 and leaves the running action untouched.
        /// </summary>
        private void PerformAction(int action) {
            if (action == 0) {
                ((ITimeoutSettings)this).ProcessPending();
                return;
            }
            lock (lockObject) {
                if (currentAction != 0) {
                    throw new CertException(168, "Busy performing current operation.");
                }
                base.ResetResponseState();
                currentAction = action;
            }
            try {
                try {
                    switch (action) {
                        // 1 builds and sends a request and parses the reply, 3 only builds, 4
                        // sends and then clears the upload data, and 5 only parses.
                        case 1:
                            this.GetTransferLog();
                            this.ExecuteAction(2);
                            this.GetChunkedEncoding();
                            break;
                        case 2:
                            this.SetUploadData(IConfigSource.EmptyBytes);
                            reader.Reset();
                            this.SetParameterCount(0);
                            this.ExecuteAction(4);
                            break;
                        case 3:
                            this.GetTransferLog();
                            break;
                        case 4:
                            this.ExecuteAction(2);
                            this.SetUploadData(IConfigSource.EmptyBytes);
                            break;
                        case 5:
                            this.GetChunkedEncoding();
                            break;
                    }
                } catch (CertException ex) {
                    this.SetUploadData(IConfigSource.EmptyBytes);
                    if (base.GetReturnedContentType().IndexOf("xml") > -1) {
                        this.GetChunkedEncoding();
                    }
                    this.ReportError(ex);
                }
            } finally {
                lock (lockObject) {
                    currentAction = 0;
                    if (pendingError != null) {
                        if (pendingError.GetErrorCode() == 201) {
                            this.Disconnect(false, false);
                        }
                        this.ThrowPendingError();
                    }
                }
            }
        }

        /// <summary>
        /// Only SOAP 1.1 adds a SOAPAction header.
        /// </summary>
        protected internal override void AppendExtraHeaders(RequestBuilder headers) {
            if (this.GetSoapVersion() == 0) {
                headers.Append("SOAPAction: " + this.soapAction + "\r\n");
            }
        }

        /// <summary>
        /// Reuses the prefix the reader's namespace list declares for the envelope URI, compared
        /// ignoring case, and falls back to "SOAP-ENV".
        /// </summary>
        private string GetEnvelopePrefix() {
            string envelopeUri = this.GetUploadData();
            for (int i = 0; i < this.GetNamespaceDeclarations().GetCount(); i++) {
                NamespaceDeclaration declaration = (NamespaceDeclaration)this.GetNamespaceDeclarations().GetItem(i);
                if (CertUtil.EqualsIgnoreCase(envelopeUri, declaration.GetUri())) {
                    return declaration.GetPrefix();
                }
            }
            return DefaultEnvelopePrefix;
        }

        protected internal void AddNamedParameter(string name, string attributes, string value) {
            this.AddParameterEntry(new SoapParameter(name, value, attributes));
        }

        /// <summary>
        /// Requires a method name (error 171) and a method URI (error 172). Example with the
        /// default prefixes, method "Add", URI "urn:calc" and parameter a=1: the body becomes
        /// &lt;SOAP-ENV:Body&gt;&lt;m:Add
        /// xmlns:m="urn:calc"&gt;&lt;a&gt;1&lt;/a&gt;&lt;/m:Add&gt;&lt;/SOAP-ENV:Body&gt;.
        /// </summary>
        protected internal void GetTransferLog() {
            if (methodName.Length == 0) {
                throw new CertException(171, "No method name. Please specify a valid MethodName.");
            }
            if (methodUri.Length == 0) {
                throw new CertException(172, "No method URI. Please specify a valid MethodURI.");
            }
            this.SetContentType(this.GetSoapContentType());
            string prefix = this.GetEnvelopePrefix();
            string envelopeUri = this.GetUploadData();
            RequestBuilder packet = new RequestBuilder();
            packet.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
            packet.Append("<" + prefix + ":Envelope xmlns:" + prefix + "=\"" + envelopeUri + "\"");
            // encodingStyle starts out as the SOAP encoding namespace, so this attribute is
            // written unless the field is emptied.
            if (this.encodingStyle.Length > 0) {
                packet.Append(" " + prefix + ":" + encodingStylePrefix + "=\"" + this.encodingStyle + "\"");
            }
            // Re-declares the reader's namespaces on the envelope, skipping the envelope namespace
            // already declared above.
            for (int i = 0; i < reader.GetNamespaceCount(); i++) {
                NamespaceDeclaration declaration = reader.GetNamespace(i);
                if (!declaration.MatchesUri(envelopeUri)) {
                    packet.Append(" xmlns:" + declaration.GetPrefix() + "=\"" + declaration.GetUri() + "\"");
                }
            }
            packet.Append(">");
            if (this.header.Length > 0) {
                packet.Append("<" + prefix + ":Header>" + this.header + "</" + prefix + ":Header>");
            }
            packet.Append("<" + prefix + ":Body><");
            if (methodNamespacePrefix.Length > 0) {
                packet.Append(methodNamespacePrefix + ":");
            }
            packet.Append(methodName);
            if (methodUri.Length > 0) {
                packet.Append(" xmlns");
                if (methodNamespacePrefix.Length > 0) {
                    packet.Append(":" + methodNamespacePrefix);
                }
                packet.Append("=\"" + methodUri + "\"");
            }
            // methodAttributes is inserted raw into the method start tag, with a space added when
            // it does not begin with one.
            if (methodAttributes != null && methodAttributes.Length > 0) {
                if (!methodAttributes.StartsWith(" ")) {
                    packet.Append(" ");
                }
                packet.Append(methodAttributes);
            }
            packet.Append(">");
            // Null entries are skipped. Element content is escaped only when bodyFormat is 0, and
            // attribute text only when bodyFormat is 1, with quotes escaped as well.
            for (int i = 0; i < parameters.GetCount(); i++) {
                SoapParameter parameter = (SoapParameter)parameters.GetItem(i);
                if (parameter == null) {
                    continue;
                }
                string name = parameter.GetName();
                if (name == null) {
                    name = "";
                }
                string content = parameter.GetTypeName();
                if (content == null) {
                    content = "";
                } else if (bodyFormat == 0) {
                    content = EscapeXml(content, false);
                }
                string attributes = parameter.GetValue();
                if (attributes == null) {
                    attributes = "";
                } else if (attributes.Length > 0) {
                    if (bodyFormat == 1) {
                        attributes = EscapeXml(attributes, true);
                    }
                    attributes = " " + attributes;
                }
                packet.Append("<" + name + attributes + ">" + content);
                packet.Append("</" + name + ">");
            }
            if (methodNamespacePrefix.Length > 0) {
                packet.Append("</" + methodNamespacePrefix + ":");
            } else {
                packet.Append("</");
            }
            packet.Append(methodName + "></" + prefix + ":Body>");
            packet.Append("</" + prefix + ":Envelope>");
            // Keeps the text for GetSoapRequest and RequestPacket, and stores its UTF-8 bytes as
            // the body to upload.
            requestPacket = packet.GetText();
            this.SetUploadData(CertUtil.GetUtf8Bytes(requestPacket));
        }

        protected internal void GetAllowCompression() {
            reader.LoadXml(this.GetSoapResponse());
        }

        /// <summary>
        /// A reply with a Fault leaves the reader positioned on it and throws error 173. Otherwise
        /// the parameters are replaced by the children of the first Body element.
        /// </summary>
        protected internal void GetChunkedEncoding() {
            this.GetAllowCompression();
            if (reader.HasXPath("/Envelope/Body/Fault")) {
                reader.SetXPath("/Envelope/Body/Fault");
                throw new CertException(173, "SOAP Fault. See the FaultCode or FaultString property for details.");
            }
            this.SetParameterCount(0);
            // The empty step with [1] selects the first child whatever its name, and the children
            // are then addressed by 1-based position.
            reader.SetXPath("/Envelope/Body/[1]");
            int count = reader.GetChildren().GetCount();
            for (int i = 1; i <= count; i++) {
                reader.SetXPath("/Envelope/Body/[1]/[" + i + "]");
                RequestBuilder attributes = new RequestBuilder();
                bool first = true;
                // Joins the attributes as local="value" separated by spaces; prefixes are dropped
                // and values are not escaped.
                for (int j = 0; j < reader.currentAttributes.GetCount(); j++) {
                    XmlAttribute attribute = (XmlAttribute)reader.currentAttributes.GetItem(j);
                    if (!first) attributes.Append(' ');
                    attributes.Append(attribute.GetLocalName()).Append("=\"").Append(attribute.GetValue()).Append("\"");
                    first = false;
                }
                parameters.Add(new SoapParameter(reader.GetElementName(), reader.GetXText(), attributes.GetText()));
            }
        }

        /// <summary>
        /// For SOAP 1.2, the Code value and, when present, the Subcode value are joined by a space.
        /// For SOAP 1.1, faultcode is used. Each lookup moves the reader's current position.
        /// </summary>
        public string GetFaultCode() {
            string code = "";
            if (this.GetSoapVersion() == 1) {
                if (reader.HasXPath("/Envelope/Body/Fault/Code/Value")) {
                    reader.SetXPath("/Envelope/Body/Fault/Code/Value");
                    code = reader.GetXText();
                    // This relative path depends on the reader still being positioned on
                    // Code/Value from the line above.
                    if (reader.HasXPath("../Subcode/Value")) {
                        reader.SetXPath("../Subcode/Value");
                        code = code + " " + reader.GetXText();
                    }
                }
            } else if (reader.HasXPath("/Envelope/Body/Fault/faultcode")) {
                reader.SetXPath("/Envelope/Body/Fault/faultcode");
                code = reader.GetXText();
            }
            return code;
        }

        public string GetFaultString() {
            if (this.GetSoapVersion() == 1) {
                if (reader.HasXPath("/Envelope/Body/Fault/Reason/Text")) {
                    reader.SetXPath("/Envelope/Body/Fault/Reason/Text");
                    return reader.GetXText();
                }
            } else if (reader.HasXPath("/Envelope/Body/Fault/faultstring")) {
                reader.SetXPath("/Envelope/Body/Fault/faultstring");
                return reader.GetXText();
            }
            return "";
        }

        /// <summary>
        /// SOAP 1.2 looks under "Detail" and SOAP 1.1 under "detail".
        /// </summary>
        public string GetFaultDetail() {
            if (this.GetSoapVersion() == 1) {
                if (reader.HasXPath("/Envelope/Body/Fault/Detail/errorcode")) {
                    reader.SetXPath("/Envelope/Body/Fault/Detail/errorcode");
                    return reader.GetXText();
                }
            } else if (reader.HasXPath("/Envelope/Body/Fault/detail/errorcode")) {
                reader.SetXPath("/Envelope/Body/Fault/detail/errorcode");
                return reader.GetXText();
            }
            return "";
        }

        public string GetFaultActor() {
            if (this.GetSoapVersion() == 1) {
                if (reader.HasXPath("/Envelope/Body/Fault/Detail/errorstring")) {
                    reader.SetXPath("/Envelope/Body/Fault/Detail/errorstring");
                    return reader.GetXText();
                }
            } else if (reader.HasXPath("/Envelope/Body/Fault/detail/errorstring")) {
                reader.SetXPath("/Envelope/Body/Fault/detail/errorstring");
                return reader.GetXText();
            }
            return "";
        }

        /// <summary>
        /// Each Raise override forwards to the sink only when the owner supplied one; otherwise the
        /// event is dropped.
        /// </summary>
        public override void RaiseMessage(int code, string text) {
            if (events != null) events.OnConnected(code, text);
        }

        public override void RaiseRedirect(string location, int code, string description, string extra) {
            if (events != null) events.OnConnectionStatus(location, code, description);
        }

        public override void RaiseRedirectCheck(string location, bool[] accept) {
            if (events != null) events.OnRedirect(location, accept);
        }

        /// <summary>
        /// The base handling runs before the sink is notified.
        /// </summary>
        public override void RaiseError(int code, string description) {
            base.RaiseError(code, description);
            if (events != null) {
                events.OnError(code, description);
            }
        }

        public override void RaiseHeader(string field, string value) {
            if (events != null) events.OnHeader(field, value);
        }

        public override void RaiseCookie(string name, string value, string expires, string domain, string path, bool secure) {
            if (events != null) events.OnSetCookie(name, value, expires, domain, path, secure);
        }

        /// <summary>
        /// Only direction 1 is forwarded for the start, progress and end of a transfer.
        /// </summary>
        public override void RaiseStatus(int direction) {
            if (direction == 1 && events != null) {
                events.OnStartTransfer(direction);
            }
        }

        public override void RaiseTransfer(int direction, long bytesTransferred, byte[] data) {
            if (direction == 1 && events != null) {
                // The percentage comes from the progress tracker kept for that direction.
                events.OnTransfer(direction, bytesTransferred, transferProgress[direction].GetPercentDone(bytesTransferred));
            }
        }

        public override void RaiseProgress(int direction) {
            if (direction == 1 && events != null) {
                events.OnEndTransfer(direction);
            }
        }

        public override void RaiseWarning(int code, string text) {
            if (events != null) events.OnDisconnected(code, text);
        }
    }

    /// <summary>
    /// Holds one parameter as a name plus two text slots; the builder uses the second slot for
    /// element content and the third for attribute text.
    /// </summary>
    internal sealed class SoapParameter : IXmlItem {
        private string name;
        private string typeName;
        private string value;

        public SoapParameter() : this("", "", "") {
        }

        public SoapParameter(string name, string typeName) : this(name, typeName, "") {
        }

        public SoapParameter(string name, string typeName, string value) {
            this.name = name;
            this.typeName = typeName;
            this.value = value;
        }

        public string GetName() {
            return this.name;
        }

        public string GetTypeName() {
            return this.typeName;
        }

        public string GetValue() {
            return this.value;
        }

        public override object Clone() {
            return MemberwiseClone();
        }
    }
}
