namespace CertStore
{
	/// <summary>An owner that hosts an engine; the engine keeps it when it is given one.</summary>
	internal class ServiceContext
	{
	}
}
