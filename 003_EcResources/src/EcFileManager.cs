using System.Diagnostics.CodeAnalysis;

namespace EcResources
{
  /// <summary>
  /// Central encapsulates file input/output (I/O).
  /// </summary>
  [SuppressMessage("Microsoft.Design", "CA1053:StaticHolderTypesShouldNotHaveConstructors")]
  public class EcFileManager
  {
    /// <summary>
    /// The file I/O manager.
    /// </summary>
    private static object _globalFileIo;


    /// <summary>
    /// Returns the file IO manager.
    /// </summary>
    public static object GlobalFileIo
    {
      // Created lazily without locking, so concurrent first access may create two instances.
      get { return _globalFileIo ?? (_globalFileIo = new EcResFileIo()); }
      set { _globalFileIo = value; }
    }


    /// <summary>
    /// Returns the global resource file IO manager.
    /// </summary>
    public static IEcResFileIo GlobalResFileIo
    {
      // Returns null if a value was assigned that does not implement IEcResFileIo.
      get { return GlobalFileIo as IEcResFileIo; }
    }
  }
}
