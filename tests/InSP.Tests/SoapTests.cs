using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using CertStore;
using Xunit;

namespace InSP.Tests
{
	public class SoapTests
	{
		const string SoapNs = "http://schemas.xmlsoap.org/soap/envelope/";
		const string SpNs = "http://schemas.microsoft.com/sharepoint/soap/";

		// Answers one request with the given status and body; hands back the request's SOAPAction and body.
		static Task<string[]> Serve(out string url, int status, string body)
		{
			// HttpListener needs a concrete port in its prefix, so a free one is found by binding
			// to port 0 and releasing it straight away.
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			url = "http://127.0.0.1:" + port + "/site/";
			HttpListener listener = new HttpListener();
			listener.Prefixes.Add(url);
			listener.Start();
			return Task.Run(() =>
			{
				try
				{
					HttpListenerContext context = listener.GetContext();
					string request = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
					string action = context.Request.Headers["SOAPAction"];
					byte[] answer = Encoding.UTF8.GetBytes(body);
					context.Response.StatusCode = status;
					context.Response.ContentType = "text/xml; charset=utf-8";
					context.Response.OutputStream.Write(answer, 0, answer.Length);
					context.Response.Close();
					return new[] { action, request };
				}
				finally
				{
					// Only one request is served. Closing in finally frees the prefix even when
					// reading or answering fails.
					listener.Close();
				}
			});
		}

		static IConnectionSettings2 Client(string url)
		{
			IConnectionSettings2 client = new IConnectionSettings2(null, new object());
			client.SetServerUrl(url);
			client.SetAuthScheme(3);
			client.ResetState();
			return client;
		}

		[Fact]
		public async Task EngineRequestIsSharePointEnvelopeAndAnswerIsRead()
		{
			string url;
			Task<string[]> server = Serve(out url, 200, "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNs + "\"><soap:Body>"
				+ "<GetListResponse xmlns=\"" + SpNs + "\"><GetListResult><List Title=\"Tasks &amp; more\" ItemCount=\"2\"/></GetListResult></GetListResponse></soap:Body></soap:Envelope>");
			IConnectionSettings2 client = Client(url);
			TextBuilder result = new TextBuilder();
			// BuildRequest fills result with the XPath of the method's result element, which is
			// used after the call.
			client.BuildRequest("GetList", result);
			// The ampersand must be escaped in the request body and read back unescaped, as the
			// listName check below shows.
			client.SetField("listName", "Tasks & more");
			client.CallService(client.listsService.GetText());
			string[] seen = await server;

			Assert.Equal(SpNs + "GetList", seen[0]);
			XmlDocument envelope = new XmlDocument();
			envelope.LoadXml(seen[1]);
			XmlElement body = (XmlElement)envelope.DocumentElement.FirstChild;
			Assert.Equal(SoapNs, envelope.DocumentElement.NamespaceURI);
			Assert.Equal("Body", body.LocalName);
			XmlElement method = (XmlElement)body.FirstChild;
			Assert.Equal("GetList", method.LocalName);
			Assert.Equal(SpNs, method.NamespaceURI);
			// The parameter element must be in the SharePoint namespace too, not in the empty
			// namespace.
			Assert.Equal(SpNs, method["listName", SpNs].NamespaceURI);
			Assert.Equal("Tasks & more", method["listName", SpNs].InnerText);

			// The path appends /List to the result path that BuildRequest returned. The parsed
			// attribute also comes back unescaped.
			client.SetXPath(result.GetText() + "/List");
			Assert.Equal("Tasks & more", client.GetValue("Title"));
			Assert.Equal(2, client.GetInt("ItemCount"));
		}

		[Fact]
		public async Task SoapFaultBecomesErrorWithFaultTextAndDetail()
		{
			string url;
			Task<string[]> server = Serve(out url, 500, "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"" + SoapNs + "\"><soap:Body><soap:Fault>"
				+ "<faultcode>soap:Server</faultcode><faultstring>Exception of type 'SoapServerException' was thrown.</faultstring>"
				+ "<detail><errorstring xmlns=\"" + SpNs + "\">List does not exist.</errorstring><errorcode xmlns=\"" + SpNs + "\">0x82000006</errorcode></detail>"
				+ "</soap:Fault></soap:Body></soap:Envelope>");
			IConnectionSettings2 client = Client(url);
			client.BuildRequest("GetList", new TextBuilder());
			client.SetField("listName", "Missing");
			CertException e = Assert.Throws<CertException>(() => client.CallService(client.listsService.GetText()));
			await server;

			// A SOAP fault becomes error 909. The message is the faultstring followed by the
			// faultcode in parentheses.
			Assert.Equal(909, e.GetErrorCode());
			Assert.Equal("Exception of type 'SoapServerException' was thrown. (soap:Server)", e.Message);
			// Going by these assertions, GetFaultActor returns the detail's errorstring and
			// GetFaultDetail its errorcode.
			Assert.Equal("List does not exist.", client.GetFaultActor());
			Assert.Equal("0x82000006", client.GetFaultDetail());
		}

		[Fact]
		public async Task ErrorTextInResultsBecomesErrorWithPlainText()
		{
			string url;
			Task<string[]> server = Serve(out url, 200, "<soap:Envelope xmlns:soap=\"" + SoapNs + "\"><soap:Body><UpdateListItemsResponse xmlns=\"" + SpNs + "\"><UpdateListItemsResult><Results>"
				+ "<Result ID=\"0,Update\"><ErrorCode>0x0</ErrorCode></Result><Result ID=\"1,Update\"><ErrorCode>0x81020016</ErrorCode><ErrorText>Item does not exist.</ErrorText></Result>"
				+ "</Results></UpdateListItemsResult></UpdateListItemsResponse></soap:Body></soap:Envelope>");
			IConnectionSettings2 client = Client(url);
			client.BuildRequest("UpdateListItems", new TextBuilder());
			// The HTTP call succeeds. The error surfaces only when CheckSoapErrors scans the
			// results, skipping the 0x0 result and reporting the ErrorText of the failing one.
			client.CallService(client.listsService.GetText());
			await server;

			CertException e = Assert.Throws<CertException>(() => client.CheckSoapErrors("UpdateListItems", ""));
			Assert.Equal(909, e.GetErrorCode());
			Assert.Equal("Item does not exist.", e.Message);
		}

		[Fact]
		public void ReaderPathsFollowPrefixesPositionsAndAttributes()
		{
			SoapReader reader = new SoapReader(null, new object());
			reader.LoadXml("<soap:Envelope xmlns:soap=\"" + SoapNs + "\" xmlns:x=\"urn:other\"><soap:Body><R xmlns=\"" + SpNs + "\"><Results>"
				+ "<Result ID=\"1,New\"><ErrorCode>0x0</ErrorCode><z:row ows_ID=\"7\" xmlns:z=\"#RowsetSchema\"/></Result>"
				+ "<Result ID=\"2,Delete\"><ErrorCode>0x1</ErrorCode><ErrorText>Gone</ErrorText></Result></Results></R></soap:Body></soap:Envelope>");

			// a prefix resolves through the declarations in scope; the envelope's own prefix is not required
			Assert.True(reader.HasXPath("/soap:Envelope/soap:Body/R/Results"));
			// An unprefixed name matches whatever namespace the element is in, and [1] picks the
			// first child element by position, whatever its name.
			Assert.True(reader.HasXPath("/Envelope/Body/[1]/Results"));
			// x is bound to urn:other, so it does not match the envelope's Body.
			Assert.False(reader.HasXPath("/Envelope/x:Body"));
			// There are only two Result elements.
			Assert.False(reader.HasXPath("/Envelope/Body/R/Results/[3]"));

			// z is declared on the row itself, as SharePoint sends it
			reader.SetXPath("/soap:Envelope/soap:Body/R/Results/[1]/z:row");
			Assert.Equal("z:row", reader.GetElementName());
			// The xmlns:z declaration is not counted as an attribute, only ows_ID.
			Assert.Equal(1, reader.GetAttributeCount());
			Assert.Equal("7", reader.GetAttribute("ows_ID"));

			reader.SetXPath("/Envelope/Body/R/Results/Result[@ID='2,Delete']/ErrorText");
			Assert.Equal("Gone", reader.GetXText());
			// A relative path is resolved from the current element.
			reader.SetXPath("../ErrorCode");
			Assert.Equal("0x1", reader.GetXText());
			reader.SetXPath("/Envelope/Body/R/Results/[last()]");
			// The last Result holds ErrorCode and ErrorText.
			Assert.Equal(2, reader.GetChildCount());

			reader.SetXPath("/");
			Assert.Equal("soap:Envelope", reader.GetElementName());
			// A path that does not exist gives 203. Malformed XML gives 201.
			Assert.Equal(203, Assert.Throws<CertException>(() => reader.SetXPath("/Envelope/Header")).GetErrorCode());
			Assert.Equal(201, Assert.Throws<CertException>(() => reader.LoadXml("<a><b></a>")).GetErrorCode());
		}
	}
}
