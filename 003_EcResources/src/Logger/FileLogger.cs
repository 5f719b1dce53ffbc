using System;
using System.IO;

namespace EcResources.Logger
{
  /// <summary>
  /// Useful implementation of a file logger.
  /// </summary>
  public class FileLogger : AbstractLogger, IDisposable
  {
    /// <summary>
    /// Use by default the standard encoding for writing logger entries.
    /// </summary>
    private TextWriter _textWriter;


    /// <summary>
    /// Filename that should be used to log into.
    /// </summary>
    private readonly String _filename;


    /// <summary>
    /// If set to true it ensures that the file handle is always open while logging. The default setting is <strong>true</strong>.
    /// </summary>
    private readonly Boolean _keepFileOpen;


    /// <summary>
    /// Class member lock object. 
    /// </summary>
    private readonly Object _classMemberLock = new Object();


    /// <summary>
    /// When maxFileSize is positive, an oversized existing file is trimmed once here, before any
    /// logging.
    /// </summary>
    public FileLogger(String filename, Boolean keepFileOpen = true, long maxFileSize = 0)
    {
      _filename = filename;
      _keepFileOpen = keepFileOpen;

      if (maxFileSize > 0 && File.Exists(filename))
      {
        ReduceFileSize(maxFileSize);
      }
    }

    #region IDisposable Members
    /// <summary>
    /// Default dispose function for the file logger.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }


    /// <summary>
    /// Default <see cref="Dispose()">Dispose</see> function for the file logger.
    /// </summary>
    /// <param name="disposing">
    /// <strong>True</strong>, only then released disposable objects of the logger.
    /// </param>
    protected virtual void Dispose(Boolean disposing)
    {
      if (!disposing)
      {
        return;
      }

      CloseInternal();
    }
    #endregion

    /// <summary>
    /// Writes a given logentry to the file.
    /// </summary>
    /// <param name="logEntry">The given logentry.</param>
    public override void LogMsg(LogEntry logEntry)
    {
      // Outside PexMode a null entry throws NullReferenceException below.
      if (InternalError.PexMode && logEntry == null)
      {
        return;
      }

      // Log file entries (exception details) bypass the level filter and are always written.
      if (logEntry.LogLevel != LogLevel.ELogFile)
      {
        if (!ProcessMessage(logEntry.LogLevel))
        {
          return;
        }
      }

      lock (_classMemberLock)
      {
        // Opens lazily; when the file cannot be opened the entry is dropped without an error.
        if ((_textWriter == null) && !OpenInternal())
        {
          return;
        }

        _textWriter.WriteLine(logEntry.ToString());
        // Flushed after every entry so the content survives a crash.
        _textWriter.Flush();

        if (!_keepFileOpen)
        {
          CloseInternal();
        }
      }
    }


    /// <summary>
    /// Opens the associated file stream.
    /// </summary>
    /// <returns>True if the stream could be opened, else <strong>false</strong>.</returns>
    public Boolean Open()
    {
      lock (_classMemberLock)
      {
        return OpenInternal();
      }
    }


    /// <summary>
    /// Closes the stream of the logger.
    /// </summary>
    public void Close()
    {
      lock (_classMemberLock)
      {
        CloseInternal();
      }
    }

    #region Utility 
    //** Utility ************************************************************
    /// <summary>
    /// Opens the associated file stream (internal use only).
    /// </summary>
    /// <returns>True if the stream could be opened, else <strong>false</strong>.</returns>
    private Boolean OpenInternal()
    {
      try
      {
        // Appends to an existing file instead of overwriting it.
        _textWriter = new StreamWriter(_filename, true);
      }
      catch (Exception)
      {
        return false;
      }

      return true;
    }


    /// <summary>
    /// Closes the internal stream (internal use only).
    /// </summary>
    private void CloseInternal()
    {
      if (_textWriter != null)
      {
        _textWriter.Close();
      }

      _textWriter = null;
    }

    private void ReduceFileSize(long maxSize)
    {
      var fi = new FileInfo(_filename);
      if (fi.Length <= maxSize)
      {
        return;
      }

      var newFile = new MemoryStream();
      using (var sw = new StreamWriter(newFile))
      using (var sr = new StreamReader((File.OpenRead(_filename))))
      {
        // calculate the space we need to reserve after removing some lines from the front,
        // so lets say take 90% into account and cut the rest
        long targetFileSize = maxSize - (long)((maxSize / 100.0) * 10.0);

        // seek to get to the point where we it's bigger than the target file size
        sr.BaseStream.Seek(fi.Length - targetFileSize, SeekOrigin.Begin);

        string line;
        bool isFirst = true;
        while ((line = sr.ReadLine()) != null)
        {
          // dont write the first line because it's incomplete for sure
          if (isFirst)
          {
            // The first line after the cut is dropped because it is normally partial.
            isFirst = false;
            continue;
          }

          // write remaining lines as we get them
          sw.WriteLine(line);
        }
      }

      // The new content is built in memory before the file is overwritten; sw is disposed but the
      // MemoryStream buffer stays readable.
      File.WriteAllBytes(_filename, newFile.ToArray());
    }
    #endregion
  }
}
