using System.IO;
using System.Reflection;

namespace EcResources
{
  /// <summary>
  /// Builds manifest resource names as namespace + section + separator + file name.
  /// </summary>
  public class EcResourcesHelper
  {
    /// <summary>
    /// Returns a read stream for an embedded resources.
    /// </summary>
    /// <param name="sectionName">
    /// The section name for which the resource should exist. This name has the form "Section"
    /// and represents the directory name relative to the executing assembly. For example the section "Suite"
    /// is is "Suite" directory of the executing assembly.
    /// </param>
    /// <param name="resourceName">
    /// The resource filename relative to the section section directory. The resource file is
    /// the bare filename without a relative or full path.
    /// </param>
    /// <returns>
    /// A read stream, otherwise <strong>null</strong> if not existing.
    /// </returns>
    public static Stream GetEmbeddedResourceStream(string sectionName, string resourceName)
    {
      // The result must match the manifest name exactly, including case, or null is returned.
      string embeddedFqnResouceName = Constants.SuiteNamespace + sectionName + Constants.PathSeparator + resourceName;

      return Assembly.GetExecutingAssembly().GetManifestResourceStream(embeddedFqnResouceName);
    }


    /// <summary>
    /// Retruns the name of all embedded resources from this module.
    /// </summary>
    /// <returns>The name of enumerated embedded resources, never <strong>null</strong>.</returns>
    public static string[] GetEmbeddedResourceNames()
    {
      return Assembly.GetExecutingAssembly().GetManifestResourceNames();
    }
  }
}
