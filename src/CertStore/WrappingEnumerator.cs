using System.Collections;

namespace CertStore
{
	/// <summary>Enumerates an inner collection, handing out each item through a wrapping delegate.</summary>
	internal class WrappingEnumerator : IEnumerator
	{
		private IEnumerator inner;
		private WrapDelegate wrap;

		public WrappingEnumerator(IEnumerator inner, WrapDelegate wrap)
		{
			this.inner = inner;
			this.wrap = wrap;
		}

		public object Current
		{
			get { return wrap(inner.Current); }
		}

		public bool MoveNext()
		{
			return inner.MoveNext();
		}

		public void Reset()
		{
			inner.Reset();
		}
	}
}
