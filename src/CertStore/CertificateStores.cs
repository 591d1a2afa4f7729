using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace CertStore
{
  /// <summary>A store .NET reads: its certificates as entries, each with the private key it holds.</summary>
  internal abstract class CollectionStore : CertificateStoreBase
  {
    private X509Certificate2Collection certificates = new X509Certificate2Collection();

    protected void Load(X509Certificate2Collection found)
    {
      certificates = new X509Certificate2Collection(found);
      foreach (X509Certificate2 c in found)
      {
        CertificateEntry entry = new CertificateEntry();
        entry.Certificate = new CertificateData();
        entry.Certificate.LoadDer(c.RawData);
        entry.Alias = c.FriendlyName;
        Entries.Add(entry);
      }
    }

    // the private key of the certificate the last search found
    public override KeyVerifier GetPrivateKey(string subject, string password)
    {
      for (int i = 0; i < Entries.GetCount(); i++)
        if (certificates[i].HasPrivateKey && GetSubjectName(((CertificateEntry)Entries.GetItem(i)).Certificate) == Subject)
          return new StoredKey(certificates[i].PrivateKey).GetPrivateKey();
      return null;
    }
  }

  /// <summary>PKCS#12: a PFX file (store type 2, the store is its name) or blob (3).</summary>
  internal sealed class Pkcs12Store : CollectionStore
  {
    public override void Open(int storeType, byte[] storeData, string password)
    {
      X509Certificate2Collection found = new X509Certificate2Collection();
      try
      {
        if (storeType == 2)
          found.Import(CertUtil.GetLatin1String(storeData), password, X509KeyStorageFlags.Exportable);
        else
          found.Import(storeData, password, X509KeyStorageFlags.Exportable);
      }
      catch (CryptographicException ex)
      {
        throw new CertException(ex, 271, "Cannot open certificate store: " + ex.Message);
      }
      Load(found);
    }
  }

  /// <summary>The user's (store type 0) or the machine's (1) certificate store of the given name, e.g. "MY".</summary>
  internal class FileStoreReader : CollectionStore
  {
    public override void Open(int storeType, byte[] storeData, string password)
    {
      X509Store store = new X509Store(CertUtil.GetLatin1String(storeData), storeType == 1 ? StoreLocation.LocalMachine : StoreLocation.CurrentUser);
      try
      {
        store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
        Load(store.Certificates);
      }
      catch (CryptographicException ex)
      {
        throw new CertException(ex, 271, "Cannot open certificate store: " + ex.Message);
      }
      finally
      {
        store.Close();
      }
    }
  }

  /// <summary>The system stores through CryptoAPI, which .NET's X509Store uses where it is there.</summary>
  internal sealed class ApiStoreReader : FileStoreReader
  {
  }
}
