using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EcResources
{
  public partial class EcTranslatorManager
  {
    /// <summary>
    /// Common base of the translator interfaces; Get(Type) finds a registered translator by it.
    /// </summary>
    public interface ITranslator
    {
    }

    #region ctor and Singleton
    // Singleton
    private static EcTranslatorManager _instance;


    /// <summary>
    /// Singleton.
    /// </summary>
    public static EcTranslatorManager Instance
    {
      get { return _instance ?? (_instance = new EcTranslatorManager()); }
    }

    private readonly List<ITranslator> _translators = new List<ITranslator>();

    public void Register(ITranslator translator)
    {
      _translators.Add(translator);
    }

    public ITranslator Get(Type type)
    {
      return _translators.FirstOrDefault(type.IsInstanceOfType);
    }
    #endregion
  }
}
