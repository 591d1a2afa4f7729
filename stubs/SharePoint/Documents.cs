// Stand-in for a SharePoint server, used for tests and examples: document libraries (files with their
// versions, folders, check-out state and document IDs) served through the FrontPage RPC endpoint
// (_vti_bin/_vti_aut/author.dll), plain GETs of documents and of versions (_vti_history), Lists.asmx
// GetListItems over a library and Versions.asmx GetVersions.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;

namespace SharePointStandIn {
	internal sealed class SpVersion {
		public int Number;
		public byte[] Data;
		public string Created, CreatedBy, Comment;
	}

	internal sealed class SpEntry {
		public int Id;
		/// <summary>The path inside the library, "folder/name".</summary>
		public string Path;
		public bool IsFolder;
		public string Created;
		public string CheckedOutBy = "";
		/// <summary>What the user who checked the file out has put since; published at check-in.</summary>
		public byte[] Draft;
		public int HiddenVersion = 1;
		/// <summary>Oldest first; the last is the current version.</summary>
		public List<SpVersion> Versions = new List<SpVersion>();

		public SpVersion Current { get { return Versions[Versions.Count - 1]; } }
		public string Name { get { return Path.Substring(Path.LastIndexOf('/') + 1); } }
		public string Parent { get { return Path.LastIndexOf('/') < 0 ? "" : Path.Substring(0, Path.LastIndexOf('/')); } }
	}

	internal sealed class SpLibrary {
		public Guid Id = Guid.NewGuid();
		public string Title;
		public int Number;
		public int NextId = 1;
		public List<SpEntry> Entries = new List<SpEntry>();
	}

	/// <summary>A FrontPage RPC error: answered as the status block of a vermeer RPC packet.</summary>
	internal sealed class RpcError : Exception {
		public readonly int Status;

		public RpcError(int status, string message) : base(message) {
			Status = status;
		}
	}

	public sealed partial class SharePointServer {
		private const string RpcVersion = "14.0.0.4762";
		private const int RpcNotFound = 589838, RpcExists = 589830, RpcNotCheckedOut = 589847, RpcBadRequest = 589826;
		private readonly List<SpLibrary> libraries = new List<SpLibrary>();
		private readonly string docIdPrefix = Guid.NewGuid().ToString("N").Substring(0, 12).ToUpperInvariant();

		//seeding and reading state
		/// <summary>Creates a document library whose root folder has the title as its URL; returns its GUID in braces.</summary>
		public string CreateLibrary(string title) {
			lock (sync) {
				if (FindLibrary(title) != null || FindList(title) != null) {
					throw new ArgumentException("There is a list " + title + " already.");
				}
				SpLibrary library = new SpLibrary { Title = title, Number = libraries.Count + 1 };
				libraries.Add(library);
				return Braced(library.Id);
			}
		}

		/// <summary>Puts a document (a new version when it is there already) or, for a path ending in "/", creates a folder.</summary>
		public void AddDocument(string library, string path, byte[] data, string comment = "") {
			lock (sync) {
				SpLibrary found = FindLibrary(library) ?? throw new ArgumentException("There is no library " + library + ".");
				try {
					if (path.EndsWith("/")) {
						CreateFolder(found, path.TrimEnd('/'));
					} else {
						Put(found, path, data, comment, false);
					}
				} catch (RpcError e) {
					throw new ArgumentException(e.Message);
				}
			}
		}

		/// <summary>The paths of the library's files and folders (folders end in "/").</summary>
		public IList<string> GetPaths(string library) {
			lock (sync) return SeededLibrary(library).Entries.Select(e => e.IsFolder ? e.Path + "/" : e.Path).ToList();
		}

		/// <summary>The published bytes of a file, or null when there is none.</summary>
		public byte[] GetDocument(string library, string path) {
			lock (sync) {
				SpEntry entry = Entry(SeededLibrary(library), path);
				return entry == null || entry.IsFolder ? null : entry.Current.Data;
			}
		}

		/// <summary>Who has the file checked out ("" for nobody).</summary>
		public string GetCheckoutUser(string library, string path) {
			lock (sync) return SeededEntry(library, path).CheckedOutBy;
		}

		/// <summary>The check-in comments of the file's versions, oldest first.</summary>
		public IList<string> GetVersionComments(string library, string path) {
			lock (sync) return SeededEntry(library, path).Versions.Select(v => v.Comment).ToList();
		}

		/// <summary>The file's document ID, as the Document ID service assigns it.</summary>
		public string GetDocumentId(string library, string path) {
			lock (sync) return DocId(SeededLibrary(library), SeededEntry(library, path));
		}

		private SpLibrary SeededLibrary(string library) {
			return FindLibrary(library) ?? throw new ArgumentException("There is no library " + library + ".");
		}

		private SpEntry SeededEntry(string library, string path) {
			return Entry(SeededLibrary(library), path) ?? throw new ArgumentException("There is no file " + path + ".");
		}

		//serving
		private void RegisterDocuments() {
			SoapOperation listItems = services["_vti_bin/lists.asmx"].Actions[Ns + "GetListItems"].Value;
			Soap("_vti_bin/lists.asmx", Ns, "GetListItems", (method, siteUrl) => {
				SpLibrary library = FindLibrary(Text(method, "listName"));
				return library == null ? listItems(method, siteUrl) : LibraryItems(method, library, siteUrl);
			});
			Soap("_vti_bin/versions.asmx", Ns, "GetVersions", (method, siteUrl) => GetVersions(Required(method, "fileName"), siteUrl));
			plainHandlers.Add((request, body, path) => {
				if (request.HttpMethod == "POST" && path.EndsWith("/_vti_bin/_vti_aut/author.dll", StringComparison.OrdinalIgnoreCase)) {
					return new Reply { ContentType = "application/x-vermeer-rpc", Body = Encoding.UTF8.GetBytes(Rpc(body)) };
				}
				byte[] data = request.HttpMethod == "GET" ? DocumentByPath(path) : null;
				return data == null ? null : new Reply { Body = data };
			});
		}

		/// <summary>The bytes behind a document's URL path, or behind a version's (/_vti_history/N/...), or null.</summary>
		private byte[] DocumentByPath(string path) {
			string[] parts = path.TrimStart('/').Split(new char[] { '/' }, 3);
			int number = 0;
			bool history = parts.Length == 3 && Same(parts[0], "_vti_history") && int.TryParse(parts[1], out number);
			string inLibrary;
			SpLibrary library = Resolve(history ? parts[2] : path, out inLibrary);
			SpEntry entry = library == null ? null : Entry(library, inLibrary);
			if (entry == null || entry.IsFolder) {
				return null;
			}
			SpVersion version = history ? entry.Versions.FirstOrDefault(v => v.Number * 512 == number) : entry.Current;
			return version == null ? null : version.Data;
		}

		//FrontPage RPC
		/// <summary>Answers one author.dll request: form fields up to the first line feed, then the document's bytes.</summary>
		private string Rpc(byte[] body) {
			int end = Array.IndexOf(body, (byte)'\n');
			Dictionary<string, string> form = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (string pair in Encoding.UTF8.GetString(body, 0, end < 0 ? body.Length : end).Split('&')) {
				int eq = pair.IndexOf('=');
				form[eq < 0 ? pair : pair.Substring(0, eq)] = eq < 0 ? "" : pair.Substring(eq + 1);
			}
			byte[] content = end < 0 ? new byte[0] : body.Skip(end + 1).ToArray();
			string method = Decode(Get(form, "method"));
			method = method.IndexOf(':') < 0 ? method : method.Substring(0, method.IndexOf(':'));
			StringBuilder html = new StringBuilder("<html><head><title>vermeer RPC packet</title></head>\n<body>\n<p>method=" + Html(method) + ":" + RpcVersion + "\n");
			try {
				html.Append(RpcMethod(method, form, content));
			} catch (RpcError e) {
				html.Append("<p>status=\n<ul>\n<li>status=" + e.Status + "\n<li>osstatus=0\n<li>msg=" + Html(e.Message) + "\n<li>osmsg=\n</ul>\n");
			}
			return html.Append("</body>\n</html>\n").ToString();
		}

		private string RpcMethod(string method, Dictionary<string, string> form, byte[] content) {
			string path, url;
			SpLibrary library;
			switch (method) {
				case "put document":
					List<KeyValuePair<string, object>> document = RpcList(Get(form, "document"));
					url = document.Where(p => p.Key == "document_name").Select(p => p.Value as string).FirstOrDefault() ?? throw BadRpc();
					library = RpcResolve(url, out path);
					if (Entry(library, path) != null && !Same(Decode(Get(form, "put_option")), "overwrite")) {
						throw new RpcError(RpcExists, "A file with the name '" + url + "' already exists.");
					}
					SpEntry put = Put(library, path, content, Decode(Get(form, "comment")), Same(Decode(Get(form, "keep_checked_out")), "true"));
					return "<p>message=successfully put document '" + Html(url) + "' as '" + Html(url) + "'\n<p>document=\n<ul>\n<li>document_name=" + Html(url) + "\n" + MetaInfo(put) + "</ul>\n";
				case "create url-directories":
					foreach (KeyValuePair<string, object> directory in RpcList(Get(form, "urldirs"))) {
						url = (directory.Value as List<KeyValuePair<string, object>> ?? throw BadRpc()).Where(p => p.Key == "url").Select(p => p.Value as string).FirstOrDefault() ?? throw BadRpc();
						library = RpcResolve(url, out path);
						CreateFolder(library, path);
					}
					return "<p>message=successfully created url-directories\n";
				case "checkout document":
				case "uncheckout document":
				case "checkin document":
					url = Decode(Get(form, "document_name"));
					library = RpcResolve(url, out path);
					SpEntry entry = Entry(library, path);
					if (entry == null || entry.IsFolder) {
						throw NotFound(url);
					} else if (method == "checkout document") {
						// A checkout of a file that another user already holds succeeds here and
						// leaves that user as the holder. SharePoint refuses to check out a file
						// that someone else has checked out.
						entry.CheckedOutBy = entry.CheckedOutBy.Length > 0 ? entry.CheckedOutBy : user;
					} else if (entry.CheckedOutBy != user) {
						throw new RpcError(RpcNotCheckedOut, "The file \"" + url + "\" is not checked out.");
					} else if (method == "uncheckout document") {
						entry.CheckedOutBy = "";
						entry.Draft = null;
					} else {
						AddVersion(entry, entry.Draft ?? entry.Current.Data, Decode(Get(form, "comment")));
						entry.Draft = null;
						entry.CheckedOutBy = Same(Decode(Get(form, "keep_checked_out")), "true") ? user : "";
					}
					entry.HiddenVersion++;
					return "<p>meta_info=\n" + MetaInfo(entry).Substring("<li>meta_info=\n".Length);
				case "remove documents":
					List<SpEntry> removed = new List<SpEntry>();
					foreach (KeyValuePair<string, object> item in RpcList(Get(form, "url_list"))) {
						library = RpcResolve(item.Key, out path);
						SpEntry gone = Entry(library, path) ?? throw NotFound(item.Key);
						removed.AddRange(library.Entries.Where(e => e == gone || e.Path.StartsWith(gone.Path + "/", StringComparison.OrdinalIgnoreCase)));
						library.Entries.RemoveAll(removed.Contains);
					}
					return "<p>message=successfully removed documents\n<p>removed_docs=\n<ul>\n" + string.Concat(removed.Where(e => !e.IsFolder).Select(e => "<ul>\n<li>document_name=" + Html(e.Path) + "\n</ul>\n"))
						+ "</ul>\n<p>removed_dirs=\n<ul>\n" + string.Concat(removed.Where(e => e.IsFolder).Select(e => "<ul>\n<li>url=" + Html(e.Path) + "\n</ul>\n")) + "</ul>\n";
				case "move document":
					string oldUrl = Decode(Get(form, "oldUrl")), newUrl = Decode(Get(form, "newUrl")), newPath;
					SpLibrary from = RpcResolve(oldUrl, out path), to = RpcResolve(newUrl, out newPath);
					Move(from, path, to, newPath, Same(Decode(Get(form, "docopy")), "true"));
					return "<p>message=successfully renamed URL '" + Html(oldUrl) + "' as '" + Html(newUrl) + "'\n<p>oldUrl=" + Html(oldUrl) + "\n<p>newUrl=" + Html(newUrl) + "\n";
			}
			throw new RpcError(RpcBadRequest, "The method '" + method + "' is not recognized.");
		}

		private SpEntry Put(SpLibrary library, string path, byte[] data, string comment, bool keepCheckedOut) {
			SpEntry entry = Entry(library, path);
			if (entry != null && entry.IsFolder) {
				throw new RpcError(RpcExists, "A folder with the name '" + library.Title + "/" + path + "' already exists.");
			} else if (entry == null) {
				entry = NewEntry(library, path, false);
				AddVersion(entry, data, comment);
			} else if (entry.CheckedOutBy == user) {
				entry.Draft = data;
			} else {
				AddVersion(entry, data, comment);
			}
			entry.HiddenVersion++;
			entry.CheckedOutBy = keepCheckedOut ? user : entry.CheckedOutBy;
			return entry;
		}

		private void CreateFolder(SpLibrary library, string path) {
			if (path.Length == 0 || Entry(library, path) != null) {
				throw new RpcError(RpcExists, "A file or folder with the name '" + library.Title + "/" + path + "' already exists.");
			}
			NewEntry(library, path, true);
		}

		/// <summary>Moves or copies a file or a folder with all it holds; its new parent folder must exist and its new path be free.</summary>
		private void Move(SpLibrary from, string path, SpLibrary to, string newPath, bool copy) {
			SpEntry moved = Entry(from, path) ?? throw NotFound(from.Title + "/" + path);
			if (newPath.Length == 0 || Entry(to, newPath) != null) {
				throw new RpcError(RpcExists, "A file or folder with the name '" + to.Title + "/" + newPath + "' already exists.");
			}
			ParentOf(to, newPath);
			foreach (SpEntry entry in from.Entries.Where(e => e == moved || e.Path.StartsWith(moved.Path + "/", StringComparison.OrdinalIgnoreCase)).ToList()) {
				string target = newPath + entry.Path.Substring(moved.Path.Length);
				if (copy) {
					SpEntry twin = NewEntry(to, target, entry.IsFolder);
					if (!entry.IsFolder) {
						AddVersion(twin, entry.Current.Data, "");
					}
				} else {
					if (to != from) {
						from.Entries.Remove(entry);
						entry.Id = to.NextId++;
						to.Entries.Add(entry);
					}
					entry.Path = target;
					entry.HiddenVersion++;
				}
			}
		}

		private SpEntry NewEntry(SpLibrary library, string path, bool isFolder) {
			ParentOf(library, path);
			SpEntry entry = new SpEntry { Id = library.NextId++, Path = path, IsFolder = isFolder, Created = Now() };
			library.Entries.Add(entry);
			return entry;
		}

		private void ParentOf(SpLibrary library, string path) {
			int slash = path.LastIndexOf('/');
			SpEntry parent = slash < 0 ? null : Entry(library, path.Substring(0, slash));
			if (slash >= 0 && (parent == null || !parent.IsFolder)) {
				throw NotFound(library.Title + "/" + path.Substring(0, slash));
			}
		}

		private void AddVersion(SpEntry entry, byte[] data, string comment) {
			entry.Versions.Add(new SpVersion { Number = entry.Versions.Count + 1, Data = data, Created = Now(), CreatedBy = user, Comment = comment });
		}

		/// <summary>The document's meta_info block, as put document and the check-in calls return it.</summary>
		private string MetaInfo(SpEntry entry) {
			DateTime modified = DateTime.ParseExact(entry.Current.Created, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			StringBuilder info = new StringBuilder("<li>meta_info=\n<ul>\n");
			info.Append("<li>vti_timelastmodified\n<li>TR|" + modified.ToString("dd MMM yyyy HH:mm:ss", CultureInfo.InvariantCulture) + " -0000\n");
			info.Append("<li>vti_filesize\n<li>IR|" + entry.Current.Data.Length + "\n<li>vti_sourcecontrolversion\n<li>SR|V" + entry.Current.Number + ".0\n");
			if (entry.CheckedOutBy.Length > 0) {
				info.Append("<li>vti_sourcecontrolcheckedoutby\n<li>SR|" + Html(entry.CheckedOutBy) + "\n");
			}
			return info.Append("</ul>\n").ToString();
		}

		/// <summary>Reads a FrontPage RPC list such as "[name=value;name=[...];token]"; each item's value is a string or a nested list.</summary>
		private static List<KeyValuePair<string, object>> RpcList(string text) {
			int at = 0;
			List<KeyValuePair<string, object>> list = RpcList(text, ref at);
			return at == text.Length ? list : throw BadRpc();
		}

		private static List<KeyValuePair<string, object>> RpcList(string text, ref int at) {
			if (at >= text.Length || text[at] != '[') {
				throw BadRpc();
			}
			List<KeyValuePair<string, object>> list = new List<KeyValuePair<string, object>>();
			for (at++; at < text.Length && text[at] != ']'; at += at < text.Length && text[at] == ';' ? 1 : 0) {
				if (text[at] == '[') {
					list.Add(new KeyValuePair<string, object>("", RpcList(text, ref at)));
					continue;
				}
				int stop = text.IndexOfAny("=;[]".ToCharArray(), at);
				if (stop < 0 || text[stop] == '[') {
					throw BadRpc();
				}
				string name = Decode(text.Substring(at, stop - at));
				object value = null;
				at = stop;
				if (text[at] == '=' && ++at < text.Length && text[at] == '[') {
					value = RpcList(text, ref at);
				} else if (stop < at) {
					stop = text.IndexOfAny(";]".ToCharArray(), at);
					value = Decode(text.Substring(at, (stop < 0 ? text.Length : stop) - at));
					at = stop < 0 ? text.Length : stop;
				}
				list.Add(new KeyValuePair<string, object>(name, value));
			}
			if (at++ >= text.Length) {
				throw BadRpc();
			}
			return list;
		}

		private SpLibrary RpcResolve(string url, out string path) {
			return Resolve(url, out path) ?? throw NotFound(url);
		}

		private static RpcError NotFound(string url) {
			return new RpcError(RpcNotFound, "The URL '" + url + "' is invalid.  It may refer to a nonexistent file or folder, or refer to a valid file or folder that is not in the current Web.");
		}

		private static RpcError BadRpc() {
			return new RpcError(RpcBadRequest, "The parameters of the request are not valid.");
		}

		private static string Decode(string text) {
			return Uri.UnescapeDataString(text.Replace('+', ' '));
		}

		private static string Html(string text) {
			return text.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;");
		}

		//SOAP
		private string LibraryItems(XmlElement method, SpLibrary library, string siteUrl) {
			XmlElement where = Child(Inner(method, "query", "Query"), "Where");
			XmlElement options = Inner(method, "queryOptions", "QueryOptions");
			XmlElement viewFields = Inner(method, "viewFields", "ViewFields");
			HashSet<string> wanted = null;
			if (viewFields != null && Elements(viewFields).Any()) {
				wanted = new HashSet<string>(Elements(viewFields).Select(e => e.GetAttribute("Name")), StringComparer.OrdinalIgnoreCase) { "ID" };
			}
			string rowLimitText = Text(method, "rowLimit").Trim();
			int rowLimit = DefaultRowLimit;
			if (rowLimitText.Length > 0 && (!int.TryParse(rowLimitText, out rowLimit) || rowLimit < 0)) {
				throw BadQuery();
			}
			rowLimit = rowLimit == 0 ? DefaultRowLimit : rowLimit;
			XmlElement paging = Child(options, "Paging"), attributes = Child(options, "ViewAttributes"), folderOption = Child(options, "Folder");
			string scope = attributes == null ? "" : attributes.GetAttribute("Scope");
			string folder = "";
			if (folderOption != null && folderOption.InnerText.Length > 0) {
				string url = folderOption.InnerText.StartsWith(siteUrl, StringComparison.OrdinalIgnoreCase) ? folderOption.InnerText.Substring(siteUrl.Length) : folderOption.InnerText;
				if (Resolve(url, out folder) != library || (folder.Length > 0 && (Entry(library, folder) == null || !Entry(library, folder).IsFolder))) {
					folder = null;
				}
			}
			// Rows always come in ID order, and any OrderBy in the query is ignored. SharePoint
			// sorts by the query's OrderBy, so paging here by the last ID only works because of
			// this fixed order.
			List<Dictionary<string, string>> rows = library.Entries
				.Where(e => folder != null && (Same(scope, "Recursive") ? !e.IsFolder && Under(e, folder) : Same(scope, "RecursiveAll") ? Under(e, folder) : Same(e.Parent, folder)))
				.OrderBy(e => e.Id).Select(e => Fields(library, e)).Where(r => where == null || Matches(Single(where), r)).ToList();
			int start = 0;
			string position = paging == null ? "" : paging.GetAttribute("ListItemCollectionPositionNext");
			if (position.Length > 0) {
				int after = int.Parse(ParsePosition(position)["ID"]);
				start = rows.TakeWhile(r => int.Parse(r["ID"]) <= after).Count();
			}
			List<Dictionary<string, string>> page = rows.Skip(start).Take(rowLimit).ToList();
			StringBuilder xml = new StringBuilder("<listitems xmlns:s=\"uuid:BDC6E3F0-6DA3-11d1-A2A3-00AA00C14882\" xmlns:dt=\"uuid:C2F41010-65B3-11d1-A29F-00AA00C14882\"");
			xml.Append(" xmlns:rs=\"urn:schemas-microsoft-com:rowset\" xmlns:z=\"#RowsetSchema\" xmlns=\"" + Ns + "\"><rs:data ItemCount=\"" + page.Count + "\"");
			if (start + page.Count < rows.Count) {
				xml.Append(" ListItemCollectionPositionNext=\"" + Escape("Paged=TRUE&p_ID=" + page[page.Count - 1]["ID"]) + "\"");
			}
			xml.Append(">");
			foreach (Dictionary<string, string> row in page) {
				xml.Append("<z:row" + string.Concat(row.Where(f => wanted == null || wanted.Contains(f.Key)).Select(f => " ows_" + f.Key + "=\"" + Escape(f.Value) + "\"")) + " />");
			}
			return xml.Append("</rs:data></listitems>").ToString();
		}

		/// <summary>A file's or folder's fields as GetListItems returns them over a library.</summary>
		private Dictionary<string, string> Fields(SpLibrary library, SpEntry entry) {
			string id = entry.Id + ";#", modified = entry.IsFolder ? entry.Created : entry.Current.Created;
			Dictionary<string, string> row = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			row["ID"] = entry.Id.ToString();
			row["LinkFilename"] = entry.Name;
			row["FileLeafRef"] = id + entry.Name;
			row["FileRef"] = id + library.Title + "/" + entry.Path;
			row["FileDirRef"] = id + library.Title + (entry.Parent.Length > 0 ? "/" + entry.Parent : "");
			row["FSObjType"] = id + (entry.IsFolder ? "1" : "0");
			row["Created"] = entry.Created;
			row["Created_x0020_Date"] = id + entry.Created;
			row["Modified"] = modified;
			row["Last_x0020_Modified"] = id + modified;
			// Every item reports the calling user, with the fixed ID 1, as both author and editor.
			// SharePoint reports the user who actually created or last changed each item, with
			// that user's own ID; the same applies to CheckoutUser below.
			row["Author"] = "1;#" + user;
			row["Editor"] = "1;#" + user;
			if (entry.CheckedOutBy.Length > 0) {
				row["CheckoutUser"] = "1;#" + entry.CheckedOutBy;
			}
			row["owshiddenversion"] = entry.HiddenVersion.ToString();
			if (!entry.IsFolder) {
				row["File_x0020_Size"] = id + entry.Current.Data.Length;
				row["_UIVersionString"] = entry.Current.Number + ".0";
				row["_dlc_DocId"] = DocId(library, entry);
				row["MetaInfo"] = id + "vti_parserversion:SR|" + RpcVersion + "\r\n_dlc_DocId:SW|" + DocId(library, entry) + "\r\nvti_sourcecontrolversion:SR|V" + entry.Current.Number + ".0\r\n";
			}
			return row;
		}

		private bool Matches(XmlElement condition, Dictionary<string, string> row) {
			List<XmlElement> parts = Elements(condition).ToList();
			if (condition.LocalName == "And" || condition.LocalName == "Or") {
				if (parts.Count != 2) {
					throw BadQuery();
				}
				return condition.LocalName == "And" ? Matches(parts[0], row) && Matches(parts[1], row) : Matches(parts[0], row) || Matches(parts[1], row);
			}
			XmlElement fieldRef = parts.FirstOrDefault(e => e.LocalName == "FieldRef") ?? throw BadQuery();
			XmlElement value = parts.FirstOrDefault(e => e.LocalName == "Value") ?? throw BadQuery();
			string actual = Get(row, fieldRef.GetAttribute("Name"));
			actual = actual.IndexOf(";#") < 0 ? actual : actual.Substring(actual.IndexOf(";#") + 2);
			// Only Eq, Neq, Contains and BeginsWith are understood, and any other CAML comparison
			// gives a bad-query fault. SharePoint also supports Lt, Gt, Leq, Geq, IsNull and
			// others. Values are compared here as case-insensitive text, whatever the field's
			// type.
			switch (condition.LocalName) {
				case "Eq": return Same(actual, value.InnerText);
				case "Neq": return !Same(actual, value.InnerText);
				case "Contains": return actual.IndexOf(value.InnerText, StringComparison.OrdinalIgnoreCase) >= 0;
				case "BeginsWith": return actual.StartsWith(value.InnerText, StringComparison.OrdinalIgnoreCase);
			}
			throw BadQuery();
		}

		private string GetVersions(string fileName, string siteUrl) {
			string url = Uri.UnescapeDataString(fileName.StartsWith(siteUrl, StringComparison.OrdinalIgnoreCase) ? fileName.Substring(siteUrl.Length) : fileName), path;
			SpLibrary library = Resolve(url, out path);
			SpEntry entry = library == null ? null : Entry(library, path);
			if (entry == null || entry.IsFolder) {
				throw SoapFault.Server("The system cannot find the file specified. (Exception from HRESULT: 0x80070002)", "0x80070002");
			}
			// Versioning is always reported as enabled, and only major versions ("N.0") exist. A
			// SharePoint library can have versioning turned off or keep minor versions.
			StringBuilder xml = new StringBuilder("<results xmlns=\"" + Ns + "\"><list id=\"" + Braced(library.Id) + "\" /><versioning enabled=\"1\" /><settings url=\""
				+ Escape(siteUrl + "_layouts/VersionSettings.aspx?List=" + Braced(library.Id)) + "\" />");
			foreach (SpVersion version in Enumerable.Reverse(entry.Versions)) {
				bool current = version == entry.Current;
				string link = siteUrl + (current ? "" : "_vti_history/" + version.Number * 512 + "/") + UrlPath(library.Title + "/" + entry.Path);
				string created = DateTime.ParseExact(version.Created, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture).ToString("M/d/yyyy h:mm tt", CultureInfo.InvariantCulture);
				xml.Append("<result version=\"" + (current ? "@" : "") + version.Number + ".0\" url=\"" + Escape(link) + "\" created=\"" + created + "\" createdBy=\"" + Escape(version.CreatedBy)
					+ "\" size=\"" + version.Data.Length + "\" comments=\"" + Escape(version.Comment) + "\" />");
			}
			return xml.Append("</results>").ToString();
		}

		//helpers
		private SpLibrary FindLibrary(string name) {
			Guid id;
			return Guid.TryParse(name, out id) ? libraries.FirstOrDefault(l => l.Id == id) : libraries.FirstOrDefault(l => Same(l.Title, name));
		}

		/// <summary>The library of a site-relative URL ("Lib/folder/name") and the path inside it, or null.</summary>
		private SpLibrary Resolve(string url, out string path) {
			url = url.Trim('/');
			int slash = url.IndexOf('/');
			path = slash < 0 ? "" : url.Substring(slash + 1);
			return FindLibrary(slash < 0 ? url : url.Substring(0, slash));
		}

		private static SpEntry Entry(SpLibrary library, string path) {
			return library.Entries.FirstOrDefault(e => Same(e.Path, path));
		}

		private static bool Under(SpEntry entry, string folder) {
			return folder.Length == 0 || entry.Path.StartsWith(folder + "/", StringComparison.OrdinalIgnoreCase);
		}

		private string DocId(SpLibrary library, SpEntry entry) {
			return docIdPrefix + "-" + library.Number + "-" + entry.Id;
		}

		private static string UrlPath(string path) {
			return string.Join("/", path.Split('/').Select(Uri.EscapeDataString));
		}

		private static string Now() {
			return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
		}
	}
}
