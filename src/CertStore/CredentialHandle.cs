/*
 * Wraps a credential SecHandle and frees it through SecurityBase.FreeCredentialsHandle, either on
 * Dispose or from the finalizer. The handle is freed at most once, and Equals compares the two
 * handle words.
 */
using System;

using nsoftware.Sys.Internal.Public;

namespace CertStore {
	internal sealed class CredentialHandle: IDisposable {
		public CredentialHandle(SecHandle h) {
			SequenceNumber = h;
		}
		~CredentialHandle() {
			Release(false);
		}
		public SecHandle GetHandle() {
			return SequenceNumber;
		}
		#region IDisposable Members

		public void Dispose() {
			Release(true);
			System.GC.SuppressFinalize(this);
		}

		#endregion

		private void Release(bool Disposing) {
			// Skips already disposed or empty wrappers. Freeing errors are swallowed, and the
			// handle is cleared in finally, so later calls do nothing.
			if (!(disposed || SequenceNumber == null)) {
				try {
					try {
						SecurityBase.FreeCredentialsHandle(SequenceNumber);
					}
					catch { }
				}
				finally {
					SequenceNumber = null;
				}
			}
			disposed = true;
		}

		private SecHandle SequenceNumber = null;
		private bool disposed = false;

		public override bool Equals(object obj) {
			if (obj == null || !(obj is CredentialHandle))
				return false;
			CredentialHandle other = (obj as CredentialHandle);
			// A wrapper with no handle equals nothing, not even itself.
			if (SequenceNumber == null || other.GetHandle() == null)
				return false;
			return (SequenceNumber.dwLower == other.GetHandle().dwLower && SequenceNumber.dwUpper == other.GetHandle().dwUpper);

		}
	}
}
