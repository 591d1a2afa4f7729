using System;
using System.IO;

namespace CertStore
{
  /// <summary>
  /// The stream type the HTTP client uploads from and downloads to: a wrapper, so any Stream a
  /// caller gives can be used, and the base of the upload sources.
  /// </summary>
  internal class SplistStream : Stream
  {
    /// <summary>
    /// Owned by this wrapper: disposing the wrapper disposes this stream too, so callers must not
    /// keep using a stream they handed in.
    /// </summary>
    private Stream inner;

    public SplistStream(Stream inner)
    {
      this.inner = inner;
    }

    // read; 0 at the end
    public int ReadBlock(byte[] buffer, int offset, int count)
    {
      return inner.Read(buffer, offset, count);
    }

    // close
    public void CloseStream()
    {
      // Close goes through Dispose(true), so the inner stream is closed as well.
      Close();
    }

    public override bool CanRead { get { return inner.CanRead; } }
    public override bool CanSeek { get { return inner.CanSeek; } }
    public override bool CanWrite { get { return inner.CanWrite; } }
    public override long Length { get { return inner.Length; } }
    public override long Position { get { return inner.Position; } set { inner.Position = value; } }
    public override void Flush() { inner.Flush(); }
    public override int Read(byte[] buffer, int offset, int count) { return inner.Read(buffer, offset, count); }
    public override long Seek(long offset, SeekOrigin origin) { return inner.Seek(offset, origin); }
    public override void SetLength(long value) { inner.SetLength(value); }
    public override void Write(byte[] buffer, int offset, int count) { inner.Write(buffer, offset, count); }

    protected override void Dispose(bool disposing)
    {
      // The inner stream is disposed only on an explicit dispose, not from a finalizer.
      if (disposing)
        inner.Dispose();
      base.Dispose(disposing);
    }
  }

  internal class ByteUploadSource : SplistStream
  {
    /// <summary>
    /// The MemoryStream is created non-writable, so CanWrite is false and Write throws.
    /// </summary>
    public ByteUploadSource(byte[] data) : base(new MemoryStream(data, false))
    {
    }
  }

  internal class FileUploadSource : SplistStream
  {
    /// <summary>
    /// FileMode.Open throws if the file does not exist; the stream is opened read-only.
    /// </summary>
    public FileUploadSource(string path) : base(new FileStream(path, FileMode.Open, FileAccess.Read))
    {
    }

    public FileUploadSource(FileSource file) : this(file.GetPath())
    {
    }

    public int ReadChunk(byte[] buffer)
    {
      // May return fewer bytes than buffer.Length; 0 means the end.
      return Read(buffer, 0, buffer.Length);
    }

    public void CloseFile()
    {
      Close();
    }
  }

  internal class BufferedUploadSource : SplistStream
  {
    /// <summary>
    /// Disposing this disposes the BufferedStream and, through it, the file source.
    /// </summary>
    public BufferedUploadSource(FileUploadSource file) : base(new BufferedStream(file))
    {
    }
  }

  /// <summary>A file named for reading.</summary>
  internal class FileSource
  {
    private string path;

    public FileSource(string path)
    {
      this.path = path;
    }

    // the path
    public string GetPath()
    {
      return path;
    }

    // the file exists
    public bool FileExists()
    {
      return File.Exists(path);
    }

    public long GetSize()
    {
      // Throws if the file does not exist.
      return new FileInfo(path).Length;
    }
  }
}
