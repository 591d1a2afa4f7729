// Stand-in for a SharePoint server, used for tests and examples: the search web service (_vti_bin/search.asmx,
// and _vti_bin/spsearch.asmx of the Foundation editions): QueryEx runs a keyword or a full-text SQL query over the
// list items the server holds and returns the result set as a DataSet; Status answers in urn:Microsoft.Search.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace SharePointStandIn {
	public sealed partial class SharePointServer {
		private const string StatusNs = "urn:Microsoft.Search";
		private const string Malformed = "Your query is malformed. Please rephrase your query.";
		private const string NoProperty = "Property doesn't exist or is used in a manner inconsistent with schema settings.";
		/// <summary>The managed properties a result row carries when the query names none.</summary>
		private static readonly string[] DefaultColumns = { "WorkId", "Rank", "Title", "Author", "Size", "Path", "Description", "Write", "SiteName", "ContentClass", "IsDocument" };
		private static readonly string[] SystemFields = { "ID", "Created", "Modified", "Editor" };
		private static readonly Regex SqlToken = new Regex("\\G\\s*('(?:[^']|'')*'|\"[^\"]*\"|[A-Za-z_][\\w.:]*|-?\\d+(?:\\.\\d+)?|<>|<=|>=|[(),=<>*])");
		private static readonly Regex KeywordToken = new Regex("([-+]?)(?:(\\w+):)?(\"[^\"]*\"|\\S+)");

		private void RegisterSearch() {
			foreach (string[] service in new[] { new[] { "_vti_bin/search.asmx", "http://microsoft.com/webservices/OfficeServer/QueryService" },
				new[] { "_vti_bin/spsearch.asmx", "http://microsoft.com/webservices/SharePoint/QueryService" } }) {
				// Status always answers ONLINE in this stub, while SharePoint reports the actual
				// state of its search service.
				Soap(service[0], service[1], "QueryEx", (method, siteUrl) => QueryEx(method, siteUrl));
				// the endpoint also serves Status, in urn:Microsoft.Search
				Soap(service[0], StatusNs, "Status", (method, siteUrl) => "ONLINE");
			}
		}

		private string QueryEx(XmlElement method, string siteUrl) {
			DateTime started = DateTime.UtcNow;
			XmlElement parameter = Parameter(method, "queryXml");
			XmlDocument packet = new XmlDocument();
			try {
				packet.LoadXml(parameter == null ? "" : parameter.InnerText);
			} catch (XmlException) {
				throw SearchFault("The request packet is malformed.");
			}
			XmlElement q = Child(packet.DocumentElement, "Query");
			XmlElement text = Child(Child(q, "Context"), "QueryText");
			if (packet.DocumentElement.LocalName != "QueryPacket" || text == null || text.InnerText.Trim().Length == 0) {
				throw SearchFault("The request packet is malformed.");
			}
			// Results reflect the lists at once here, while SharePoint returns only what its
			// crawler has indexed so far.
			List<Dictionary<string, string>> all = SearchItems(siteUrl), hits = all;
			List<string> columns = Elements(Child(q, "Properties") ?? packet.CreateElement("x")).Select(p => p.GetAttribute("name")).ToList();
			List<KeyValuePair<string, bool>> order = Elements(Child(q, "SortByProperties") ?? packet.CreateElement("x"))
				.Select(p => new KeyValuePair<string, bool>(p.GetAttribute("name"), !Same(p.GetAttribute("Direction"), "Descending"))).ToList();
			if (Same(text.GetAttribute("type"), "MSSQLFT")) {
				hits = SqlQuery(text.InnerText, hits, columns, order);
			} else if (Same(text.GetAttribute("type"), "STRING")) {
				hits = KeywordQuery(text.InnerText, hits);
			} else {
				throw SearchFault("The request packet is malformed.");
			}
			if (columns.Count == 0) {
				columns.AddRange(DefaultColumns);
			}
			if (order.Count == 0) {
				order.Add(new KeyValuePair<string, bool>("Rank", false));
			}
			foreach (string name in columns.Concat(order.Select(o => o.Key)).Where(n => !all.Any(h => h.ContainsKey(n)) && !DefaultColumns.Contains(n, StringComparer.OrdinalIgnoreCase))) {
				throw SearchFault(NoProperty);
			}
			hits.Sort((a, b) => {
				foreach (KeyValuePair<string, bool> key in order) {
					int c = CompareProperty(Get(a, key.Key), Get(b, key.Key));
					if (c != 0) {
						return key.Value ? c : -c;
					}
				}
				return CompareProperty(Get(a, "WorkId"), Get(b, "WorkId"));
			});
			int startAt, count;
			if (!int.TryParse(Child(Child(q, "Range"), "StartAt")?.InnerText ?? "1", out startAt) || !int.TryParse(Child(Child(q, "Range"), "Count")?.InnerText ?? "10", out count) || startAt < 1 || count < 0) {
				throw SearchFault("The request packet is malformed.");
			}
			List<Dictionary<string, string>> page = hits.Skip(startAt - 1).Take(count).ToList();

			StringBuilder xml = new StringBuilder("<xs:schema id=\"Results\" xmlns=\"\" xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" xmlns:msdata=\"urn:schemas-microsoft-com:xml-msdata\"");
			xml.Append(" xmlns:msprop=\"urn:schemas-microsoft-com:xml-msprop\"><xs:element name=\"Results\" msdata:IsDataSet=\"true\" msdata:UseCurrentLocale=\"true\" msprop:ElapsedTime=\"");
			xml.Append((int)(DateTime.UtcNow - started).TotalMilliseconds + "\"><xs:complexType><xs:choice minOccurs=\"0\" maxOccurs=\"unbounded\">");
			// TotalRows is always the exact count here, unlike SharePoint, which may send an
			// estimate with IsTotalRowsExact False.
			xml.Append("<xs:element name=\"RelevantResults\" msprop:TotalRows=\"" + hits.Count + "\" msprop:IsTotalRowsExact=\"True\"><xs:complexType><xs:sequence>");
			xml.Append(string.Concat(columns.Select(c => "<xs:element name=\"" + Escape(c) + "\" type=\"xs:" + (c == "WorkId" || c == "Size" ? "long" : c == "Rank" ? "int" : "string") + "\" minOccurs=\"0\" />")));
			xml.Append("</xs:sequence></xs:complexType></xs:element></xs:choice></xs:complexType></xs:element></xs:schema>");
			xml.Append("<diffgr:diffgram xmlns:msdata=\"urn:schemas-microsoft-com:xml-msdata\" xmlns:diffgr=\"urn:schemas-microsoft-com:xml-diffgram-v1\">");
			if (page.Count > 0) {
				xml.Append("<Results xmlns=\"\">");
				for (int i = 0; i < page.Count; i++) {
					xml.Append("<RelevantResults diffgr:id=\"RelevantResults" + (i + 1) + "\" msdata:rowOrder=\"" + i + "\">");
					xml.Append(string.Concat(columns.Where(c => Get(page[i], c).Length > 0).Select(c => "<" + c + ">" + Escape(Get(page[i], c)) + "</" + c + ">")));
					xml.Append("</RelevantResults>");
				}
				xml.Append("</Results>");
			}
			return xml.Append("</diffgr:diffgram>").ToString();
		}

		/// <summary>Every list item as a search document: its managed properties and its fields by internal name.</summary>
		private List<Dictionary<string, string>> SearchItems(string siteUrl) {
			List<Dictionary<string, string>> items = new List<Dictionary<string, string>>();
			foreach (SpList list in lists) {
				foreach (SpItem item in list.Items) {
					Dictionary<string, string> hit = new Dictionary<string, string>(item.Values, StringComparer.OrdinalIgnoreCase);
					hit["WorkId"] = (items.Count + 1).ToString();
					hit["Author"] = Regex.Replace(Get(item.Values, "Author"), "^\\d+;#", "");
					hit["Size"] = Encoding.UTF8.GetByteCount(string.Concat(item.Values.Values)).ToString();
					hit["Path"] = siteUrl + "Lists/" + list.Title + "/DispForm.aspx?ID=" + item.Id;
					hit["Write"] = Get(item.Values, "Modified").Replace(' ', 'T');
					hit["SiteName"] = siteUrl;
					hit["ContentClass"] = "STS_ListItem_GenericList";
					hit["IsDocument"] = "False";
					hit["Rank"] = "0";
					items.Add(hit);
				}
			}
			return items;
		}

		/// <summary>Keyword syntax: words and "phrases", each required; prop:value restricts to one property; -term excludes.</summary>
		private static List<Dictionary<string, string>> KeywordQuery(string text, List<Dictionary<string, string>> items) {
			List<Match> terms = KeywordToken.Matches(text).Cast<Match>().ToList();
			return items.Where(hit => {
				int rank = 0;
				foreach (Match term in terms) {
					int found = Occurrences(term.Groups[2].Success ? Get(hit, term.Groups[2].Value) : FullText(hit), term.Groups[3].Value);
					if ((found > 0) == (term.Groups[1].Value == "-")) {
						return false;
					}
					rank += found;
				}
				// Rank is the occurrence count times 100 in this stub, whereas SharePoint computes
				// it with its ranking model.
				hit["Rank"] = (rank * 100).ToString();
				return true;
			}).ToList();
		}

		/// <summary>
		/// Full-text SQL: SELECT columns FROM SCOPE() [WHERE condition] [ORDER BY column [ASC|DESC], ...], where a condition
		/// combines CONTAINS([column,] 'terms'), FREETEXT([column,] 'words'), column op 'value' and column LIKE 'pattern'
		/// with AND, OR, NOT and parentheses.
		/// </summary>
		private static List<Dictionary<string, string>> SqlQuery(string sql, List<Dictionary<string, string>> items, List<string> columns, List<KeyValuePair<string, bool>> order) {
			List<string> tokens = new List<string>();
			int at = 0;
			for (Match m = SqlToken.Match(sql); m.Success && m.Length > 0; m = SqlToken.Match(sql, at += m.Length)) {
				tokens.Add(m.Groups[1].Value);
			}
			if (sql.Substring(at).Trim().Length > 0) {
				throw SearchFault(Malformed);
			}
			int pos = 0;
			Func<string, bool> isWord = w => pos < tokens.Count && Same(tokens[pos], w);
			Action<string> expect = w => {
				if (!isWord(w)) {
					throw SearchFault(Malformed);
				}
				pos++;
			};
			Func<string> column = () => {
				if (pos >= tokens.Count || !(char.IsLetter(tokens[pos][0]) || tokens[pos][0] == '"' || tokens[pos][0] == '_')) {
					throw SearchFault(Malformed);
				}
				return tokens[pos++].Trim('"');
			};
			Func<string> literal = () => pos < tokens.Count && tokens[pos][0] == '\'' ? tokens[pos++].Substring(1, tokens[pos - 1].Length - 2).Replace("''", "'")
				: pos < tokens.Count && (char.IsDigit(tokens[pos][0]) || tokens[pos][0] == '-') ? tokens[pos++] : throw SearchFault(Malformed);
			expect("SELECT");
			columns.Clear();
			do {
				if (isWord("*")) {
					pos++;
					columns.AddRange(DefaultColumns);
				} else {
					columns.Add(column());
				}
			} while (isWord(",") && ++pos > 0);
			expect("FROM");
			// Whatever follows FROM is skipped here, while SharePoint's full-text SQL takes only
			// SCOPE() in that place.
			while (pos < tokens.Count && !isWord("WHERE") && !isWord("ORDER")) {
				pos++;
			}
			Func<Dictionary<string, string>, int> where = hit => 1;
			if (isWord("WHERE")) {
				pos++;
				Func<Func<Dictionary<string, string>, int>> or = null, and = null, not = null, primary = null;
				or = () => {
					Func<Dictionary<string, string>, int> left = and();
					while (isWord("OR") && ++pos > 0) {
						Func<Dictionary<string, string>, int> a = left, b = and();
						left = hit => Math.Max(a(hit), b(hit));
					}
					return left;
				};
				and = () => {
					Func<Dictionary<string, string>, int> left = not();
					while (isWord("AND") && ++pos > 0) {
						Func<Dictionary<string, string>, int> a = left, b = not();
						left = hit => Math.Min(a(hit), b(hit)) > 0 ? a(hit) + b(hit) : 0;
					}
					return left;
				};
				not = () => {
					if (isWord("NOT") && ++pos > 0) {
						Func<Dictionary<string, string>, int> a = not();
						return hit => a(hit) > 0 ? 0 : 1;
					}
					return primary();
				};
				primary = () => {
					if (isWord("(") && ++pos > 0) {
						Func<Dictionary<string, string>, int> inner = or();
						expect(")");
						return inner;
					} else if (isWord("CONTAINS") || isWord("FREETEXT")) {
						bool all = isWord("CONTAINS");
						pos++;
						expect("(");
						string property = pos + 1 < tokens.Count && tokens[pos + 1] == "," ? column() : null;
						if (property != null) {
							pos++;
						}
						string terms = literal();
						expect(")");
						List<string> words = Regex.Matches(terms, "\"[^\"]*\"|[^\\s\"]+").Cast<Match>().Select(m => m.Value).ToList();
						all = all && !words.Any(w => Same(w, "OR"));
						words.RemoveAll(w => Same(w, "AND") || Same(w, "OR"));
						return hit => {
							List<int> found = words.Select(w => Occurrences(property == null || Same(property, "DefaultProperties") ? FullText(hit) : Get(hit, property), w)).ToList();
							return all && found.Contains(0) || found.Sum() == 0 ? 0 : found.Sum();
						};
					}
					string name = column();
					if (isWord("LIKE") && ++pos > 0) {
						Regex like = new Regex("^" + Regex.Escape(literal()).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);
						return hit => like.IsMatch(Get(hit, name)) ? 1 : 0;
					}
					string op = pos < tokens.Count ? tokens[pos++] : "";
					string value = literal();
					Func<int, bool> test = op == "=" ? (Func<int, bool>)(c => c == 0) : op == "<>" ? c => c != 0 : op == "<" ? c => c < 0
						: op == ">" ? c => c > 0 : op == "<=" ? c => c <= 0 : op == ">=" ? (Func<int, bool>)(c => c >= 0) : throw SearchFault(Malformed);
					return hit => test(CompareProperty(Get(hit, name), value)) ? 1 : 0;
				};
				where = or();
			}
			if (isWord("ORDER")) {
				pos++;
				expect("BY");
				order.Clear();
				do {
					string name = column();
					bool ascending = !isWord("DESC");
					if (isWord("ASC") || isWord("DESC")) {
						pos++;
					}
					order.Add(new KeyValuePair<string, bool>(name, ascending));
				} while (isWord(",") && ++pos > 0);
			}
			if (pos < tokens.Count) {
				throw SearchFault(Malformed);
			}
			return items.Where(hit => {
				int rank = where(hit);
				hit["Rank"] = (rank * 100).ToString();
				return rank > 0;
			}).ToList();
		}

		/// <summary>How often a word, a word* prefix or a "phrase" occurs in the text, as whole words.</summary>
		private static int Occurrences(string text, string term) {
			term = term.Trim('"');
			bool prefix = term.EndsWith("*");
			term = Regex.Escape(term.TrimEnd('*')).Replace("\\ ", "\\s+");
			return term.Length == 0 ? 0 : Regex.Matches(text, "\\b" + term + (prefix ? "" : "\\b"), RegexOptions.IgnoreCase).Count;
		}

		private static string FullText(Dictionary<string, string> hit) {
			return string.Join(" ", hit.Where(p => p.Key == "Title" || p.Key == "Author" || !DefaultColumns.Concat(SystemFields).Contains(p.Key)).Select(p => p.Value));
		}

		private static int CompareProperty(string a, string b) {
			double x, y;
			if (double.TryParse(a, NumberStyles.Float, CultureInfo.InvariantCulture, out x) && double.TryParse(b, NumberStyles.Float, CultureInfo.InvariantCulture, out y)) {
				return x.CompareTo(y);
			}
			return string.Compare(a, b, StringComparison.OrdinalIgnoreCase);
		}

		private static SoapFault SearchFault(string message) {
			return new SoapFault("soap:Server", message, message, null);
		}
	}
}
