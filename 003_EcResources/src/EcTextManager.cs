/*
 * Loads an embedded lexicon XML resource into two maps: one from a numeric code to a language text
 * id, and one from an argument string to that numeric code. TranslateMessage replaces a message
 * with the language manager's text for a known code. TranslateArgument finds the code for an
 * argument string and then goes through TranslateMessage. Load must run before any translation
 * takes effect; it clears both maps first, so calling it again rebuilds them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using EcResources.Language;

namespace EcResources
{
  public class EcTextManager
  {
    private readonly Dictionary<UInt32, Int32> _lexiconTranslationContainer;
    private readonly Dictionary<string, UInt32> _lexiconArgumentContainer;

    // Singleton
    private static EcTextManager _instance;

    private bool _loaded;

    /// <summary>
    /// Singleton.
    /// </summary>
    public static EcTextManager Instance
    {
      get { return _instance ?? (_instance = new EcTextManager()); }
    }


    public bool IsLoaded
    {
      get { return _loaded;  }
    }
    /// <summary>
    /// Constructor.
    /// </summary>
    private EcTextManager()
    {
      _lexiconTranslationContainer = new Dictionary<UInt32, Int32>();
      _lexiconArgumentContainer = new Dictionary<string, UInt32>();
    }


    public void TranslateMessage(UInt32 code, ref String msg)
    {
      // An unknown code leaves msg unchanged.
      if (_lexiconTranslationContainer.ContainsKey(code))
      {
        msg = EcLanguageManager.Instance[_lexiconTranslationContainer[code]].Text;
      }
    }


    public void TranslateArgument(ref String msg)
    {
      // A string with no mapped code is left as it is.
      if (!_lexiconArgumentContainer.ContainsKey(msg))
      {
        return;
      }
      TranslateMessage(_lexiconArgumentContainer[msg], ref msg);
    }

    public bool Load()
    {
      // clear current container
      _lexiconTranslationContainer.Clear();
      _lexiconArgumentContainer.Clear();

      var resource = EcResourcesHelper.GetEmbeddedResourceStream(Constants.SuiteName,
          Constants.LexiconFileName);

      if (resource == null)
      {
        return false;
      }

      try
      {
        // create a new XmlReader
        using (var reader = XmlReader.Create(resource))
        {
          // move to the content of the xml-document
          reader.MoveToContent();

          while (reader.Read())
          {
            if (reader.NodeType == XmlNodeType.Element)
            {
              var keyString = reader.GetAttribute(Constants.AttributeKey);
              var valueString = reader.GetAttribute(Constants.AttributeValue);
              var argumentString = reader.GetAttribute(Constants.AttributeField);

              UInt32 key;
              Int32 value;

              // Elements that lack any of the three attributes, or whose key is not hex or whose
              // value is not an integer, are skipped. A "0x" prefix is removed before hex parsing,
              // so key "0x1A" parses to 26.
              if (!String.IsNullOrEmpty(keyString) && !String.IsNullOrEmpty(valueString) &&
                  !String.IsNullOrEmpty(argumentString) &&
                  UInt32.TryParse(keyString.Replace("0x", ""), NumberStyles.AllowHexSpecifier, null, out key) &&
                  Int32.TryParse(valueString, out value))
              {
                // The first entry for a key wins, and later entries with the same key are dropped
                // along with their argument string. Two different keys that share an argument
                // string leave that string mapped to the later key.
                if (!_lexiconTranslationContainer.ContainsKey(key))
                {
                  _lexiconTranslationContainer[key] = value;
                  _lexiconArgumentContainer[argumentString] = key;
                }
              }
            }
          }
        }
      }
      catch (Exception)
      {
      }
      // Load returns true even when parsing throws or finds no entries; only a missing resource
      // gives false. IsLoaded reports whether at least one entry was stored.
      _loaded = _lexiconTranslationContainer.Count > 0;
      return true;
    }
  }
}
