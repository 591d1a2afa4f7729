/*
 * Declares the internal contracts that tie connection records, transport channels and the event
 * sinks together. IRecordProperties holds a connection's options as getter/setter pairs next to
 * send and receive calls and Raise* callbacks. IChannel is the transport a record points at
 * through SetChannel and GetChannel. IStreamSink and ISslEventSink are the callback targets a
 * channel is given through SetSink and SetSslSink. The seven interfaces that derive from
 * ISslEventSink each add FireError plus their own Fire* callbacks, so any implementer of them also
 * receives SSL status and server-authentication events. WrapDelegate is the conversion hook that
 * SPColumnList passes to its enumerators.
 */
using System;

namespace CertStore {

	/// <summary>
	/// Most members come as Get/Set pairs over one setting. IsConnected has no setter and
	/// SetSslStarted has no getter, so through this interface those two values go one way only. The
	/// Raise* methods pass errors as CertException and a connection result as an int code plus a
	/// byte payload.
	/// </summary>
	internal interface IRecordProperties {
		object GetTag();
		void SetTag(object value);
		string GetRemoteHost();
		void SetRemoteHost(string value);
		int GetRemotePort();
		void SetRemotePort(int value);
		string GetLocalHost();
		void SetLocalHost(string value);
		int GetLocalPort();
		void SetLocalPort(int value);
		bool IsConnected();
		bool GetKeepAlive();
		void SetKeepAlive(bool value);
		bool GetLinger();
		void SetLinger(bool value);
		long GetBytesTransferred();
		void SetBytesTransferred(long value);
		bool GetNoDelay();
		void SetNoDelay(bool value);
		bool GetReuseAddress();
		void SetReuseAddress(bool value);
		bool GetAcceptData();
		void SetAcceptData(bool value);
		bool GetUseIPv6();
		void SetUseIPv6(bool value);
		int GetLingerTime();
		void SetLingerTime(int value);
		bool GetSingleLineMode();
		void SetSingleLineMode(bool value);
		bool GetUseSsl();
		void SetUseSsl(bool value);
		int GetTimeout();
		void SetTimeout(int value);
		bool GetBlocking();
		void SetBlocking(bool value);
		bool GetReadyToSend();
		void SetReadyToSend(bool value);
		bool GetUseConnection();
		void SetUseConnection(bool value);
		int GetInBufferSize();
		void SetInBufferSize(int value);
		int GetOutBufferSize();
		void SetOutBufferSize(int value);
		int GetMaxLineLength();
		void SetMaxLineLength(int value);
		int GetTypeOfService();
		void SetTypeOfService(int value);
		byte[] GetEol();
		void SetEol(byte[] value);
		int GetBytesPending();
		void SetBytesPending(int value);
		bool GetAutoFlush();
		void SetAutoFlush(bool value);
		void SetSslStarted(bool value);
		bool GetShutdownOnClose();
		void SetShutdownOnClose(bool value);
		bool GetProcessing();
		void SetProcessing(bool value);
		bool GetDataAvailable();
		void SetDataAvailable(bool value);
		void Flush();
		void Disconnect(bool force);
		void Shutdown(bool send, bool receive);
		void Send(byte[] data);
		void Send(byte[] data, int offset, int count);
		void SendTimed(byte[] data, int offset, int count, int timeout);
		int Receive();
		void SendLine(byte[] data);
		void Reset();
		void SetChannel(IChannel value);
		IChannel GetChannel();
		void Close();
		void RaiseError(CertException error);
		void RaiseDisconnect(CertException error);
		void RaiseData(byte[] data, bool endOfLine);
		void RaiseClose(CertException error);
		void RaiseReadyToSend();
		void RaiseConnected(int code, byte[] data);
	}

	/// <summary>
	/// Proxy auth scheme and proxy SSL type travel as plain ints rather than enum types, so a
	/// caller that starts from an enum value must cast.
	/// </summary>
	internal interface IConnectionSettings {
		void SetProxyServer(string value);
		string GetProxyServer();
		void SetProxyPort(int value);
		int GetProxyPort();
		void SetProxyAuthScheme(int value);
		int GetProxyAuthScheme();
		void SetProxySslType(int value);
		int GetProxySslType();
		void SetAutoDetect(bool value);
		bool GetAutoDetect();
		bool IsSecure();
		bool HasCertificate();
		void SetCertificate(CertificateData value);
		CertificateData GetCertificate();
	}

	/// <summary>
	/// Write takes flags and a timeout on top of the offset/count window that IChannel.Write uses.
	/// OnClose reports through its bool whether the close was graceful.
	/// </summary>
	internal interface IStreamSink {
		int Read(byte[] buffer, int offset, int count);
		void Write(byte[] buffer, int offset, int count, int flags, int timeout);
		void OnData(byte[] data);
		void OnError(CertException error);
		void OnReadyToSend();
		void OnClose(bool graceful);
		void OnConnected();
	}

	/// <summary>
	/// FireSSLServerAuthentication passes accept as a bool array. Arrays are shared by reference,
	/// so a handler that sets an element changes the value the caller reads once the call returns.
	/// </summary>
	internal interface ISslEventSink {
		void FireSSLStatus(string message);
		void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept);
	}

	internal interface IPropertyDescriber {
		string[] GetDescriptiveProps();
		bool GetShouldSerialize();
	}

	internal interface IByteWriter {
		void Write(byte[] buffer, int offset, int count);
	}

	/// <summary>
	/// Converts one stored object into its public form. SPColumnList supplies its Wrap method,
	/// which returns an SPColumn unchanged, so the delegate can be applied to values that are
	/// already wrapped without wrapping them twice.
	/// </summary>
	internal delegate object WrapDelegate(object value);

	/// <summary>
	/// ReportCertificate and ReportServerCertificate carry the same certificate fields. The first
	/// adds a code and flags, while the second reports an accepted flag.
	/// </summary>
	internal interface IRequestSender {
		void ReportCertificate(byte[] certEncoded, string subject, string issuer, string status, int code, int flags);
		void ReportServerCertificate(byte[] certEncoded, string subject, string issuer, string status, bool accepted);
		void ReportHeader(string name, int code, string description, int length);
		void ReportError(int code, string description);
		void ReportStatus(string message);
	}

	internal interface IWorkflowEvents : ISslEventSink {
		void FireError(int errorCode, string description);
		/// <summary>
		/// Created and modified times are passed as strings here and in the sibling event
		/// interfaces, so these signatures imply no parsing or time zone.
		/// </summary>
		void FireWorkflow(string name, string id, string status, string author, string created);
	}

	internal interface ISiteEvents : ISslEventSink {
		void FireColumn(string name, string displayName, string columnType, bool required, string description);
		void FireContentType(string id, string name, string group, string description, string parentId);
		void FireDocumentLibrary(string id, string title, string description, string url, int itemCount);
		void FireList(string id, int baseType, int itemCount, string title, string description, string created, string modified, int serverTemplate, string url);
		void FireTemplate(string name, string title, string description, string id);
		void FireSubSite(string title, string url);
		void FireError(int errorCode, string description);
	}

	internal interface IItemEvents : ISslEventSink {
		void FireAttachment(string url);
		void FireItem(int id, string title, string created, string modified);
		void FireError(int errorCode, string description);
	}

	internal interface IViewEvents : ISslEventSink {
		void FireError(int errorCode, string description);
		void FireViewList(string name, string displayName, string url, string viewType, bool isDefault);
	}

	internal interface ITransferEvents : ISslEventSink {
		void FireVersion(string version, string url, string createdBy, long size, string created, string comments);
		void FireConnected(int statusCode, string description);
		void FireDisconnected(int statusCode, string description);
		/// <summary>
		/// The size is a string here but a long in FireVersion, so a handler cannot assume one
		/// numeric type for sizes.
		/// </summary>
		void FireDocument(string name, string url, string author, string created, string modified, string size, string checkedOutBy, bool isFolder);
		void FireEndTransfer(int direction);
		void FireError(int errorCode, string description);
		void FireStartTransfer(int direction);
		/// <summary>
		/// The direction is the same int that FireStartTransfer and FireEndTransfer take, so a
		/// handler can match start, progress and end events by it.
		/// </summary>
		void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
	}

	internal interface IUserEvents : ISslEventSink {
		void FireGroup(string name, string description, string owner, string ownerType, string id);
		void FireRole(string name, bool hidden, string description, string type, long permissions, string id);
		void FireUser(string loginName, string name, bool isSiteAdmin, bool isDomainGroup, string email, string notes, string id, string sid);
		void FireError(int errorCode, string description);
	}

	internal interface IErrorEvents : ISslEventSink {
		void FireError(int errorCode, string description);
	}

	internal interface IRemoteOperations {
		void SendRequest(byte[] body);
		void Delete(string url);
		void Copy(string source, string destination, string options, bool overwrite);
		void Get(string url);
		void ReportError(int code, string description);
		void Post(string url, string[] headers);
		void Put(string url);
		void Head(string url);
		void Options(string url);
		void SetHeader(string name, string value);
		void Move(string source, string destination, string options, bool overwrite);
		void Rename(string url, string newName);
	}

	/// <summary>
	/// Its members match IProgressEvents except OnTransfer, which here has no byte payload. A class
	/// implementing both must supply both OnTransfer overloads.
	/// </summary>
	internal interface SoapEventSink {
		void OnConnected(int code, string description);
		void OnConnectionStatus(string eventName, int code, string description);
		void OnDisconnected(int code, string description);
		void OnHeader(string field, string value);
		void OnRedirect(string location, bool[] accept);
		void OnSetCookie(string name, string value, string expires, string domain, string path, bool secure);
		void OnStatus(string httpVersion, int statusCode, string description);
		void OnStartTransfer(int direction);
		void OnTransfer(int direction, long bytesTransferred, int percentDone);
		void OnEndTransfer(int direction);
		void OnError(int code, string description);
	}

	internal interface IChannel {
		bool IsOpen();
		int Read(byte[] buffer, int offset, int count);
		void Write(byte[] buffer, int offset, int count);
		void WriteWithTimeout(byte[] buffer, int offset, int count, int timeout);
		object GetTag();
		void SetSink(IStreamSink sink);
		void SetHost(string value);
		void SetLocalHost(string value);
		void SetUseSsl(bool value);
		void SetCertificate(CertificateData value);
		void SetTag(object value);
		void SetTimeout(int value);
		void SetProxy(ChannelProxy value);
		void SetBlocking(bool value);
		void SetNoDelay(bool value);
		void SetSslSink(ISslEventSink sink);
		void Close();
		void Shutdown(bool force);
	}

	internal interface IWriteEvents {
		void OnError(int code, string description);
		void OnComplete(int code);
	}

	internal interface IBlobSource {
		void Append(byte[] data, int offset, int count);
		byte[] ToArray();
		long GetLength();
	}

	/// <summary>
	/// OnData carries an endOfLine flag with the same shape as IRecordProperties.RaiseData, and
	/// OnReadyToSend matches RaiseReadyToSend.
	/// </summary>
	internal interface IStatusEvents {
		void OnConnected(int code, string description);
		void OnConnectionStatus(string eventName, int code, string description);
		void OnData(byte[] data, bool endOfLine);
		void OnDisconnected(int code, string description);
		void OnError(int code, string description);
		void OnReadyToSend();
	}

	internal interface IProgressEvents {
		void OnConnected(int code, string description);
		void OnConnectionStatus(string eventName, int code, string description);
		void OnDisconnected(int code, string description);
		void OnStartTransfer(int direction);
		void OnError(int code, string description);
		void OnHeader(string field, string value);
		void OnRedirect(string location, bool[] accept);
		void OnSetCookie(string name, string value, string expires, string domain, string path, bool secure);
		void OnStatus(string httpVersion, int statusCode, string description);
		void OnEndTransfer(int direction);
		void OnTransfer(int direction, long bytesTransferred, int percentDone, byte[] text);
	}

}
