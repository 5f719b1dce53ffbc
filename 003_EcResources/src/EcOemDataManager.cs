using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using EcResources.Logger;

namespace EcResources
{
  /// <summary>
  /// Lazily created singleton holding branding values by id, loaded from an installed file or from
  /// the embedded defaults.
  /// </summary>
  public class EcOemDataManager
  {
    private static EcOemDataManager _instance;

    // container for the replacer
    private Dictionary<string, string> _replacerList;

    // the language code
    private string _language;

    private EcOemDataManager()
    {
      _language = Constants.DefaultLanguage;

      LoadInternal();
    }


    // Singleton
    public static EcOemDataManager Instance
    {
      get { return _instance ?? (_instance = new EcOemDataManager()); }
    }


    public static string OemDirectory
    {
      get
      {
        // GetInstallDir already ends with a separator, so this path contains a doubled separator.
        return EcResFileIo.GetInstallDir() + Path.DirectorySeparatorChar + Constants.OemFilesPath +
            Path.DirectorySeparatorChar;
      }
    }

    public void SetLanguage(string languageTag)
    {
      _language = languageTag;

      LoadInternal();
    }


    /// <summary>
    /// The installed file takes precedence; the embedded defaults are read when it is missing or
    /// cannot be opened.
    /// </summary>
    private void LoadInternal()
    {
      // first try to read the values from the OEM specific file. This file is overwritten 
      // when the new OEM package is installed.
      if (Directory.Exists(OemDirectory) && File.Exists(OemDirectory + Constants.OemFilename))
      {
        Stream file = null;
        try
        {
          file = File.OpenRead(OemDirectory + Constants.OemFilename);

          LoadLanguageFile(file);
          return;
        }
        catch (Exception)
        {
          // A failure opening the installed file falls back to the embedded defaults below.
        }
        finally
        {
          if (file != null)
          {
            file.Close();
          }
        }
      }

      // read OEM configuration from the resources. It contains the default values for the OEM
      // specific data.
      Stream resource = EcResourcesHelper.GetEmbeddedResourceStream(Constants.SuiteName,
          Constants.OemFilename);

      if (resource != null)
      {
        LoadLanguageFile(resource);
      }
    }


    private void LoadLanguageFile(Stream stream)
    {
      // Replaced before parsing, so a parse error keeps only the values read so far.
      _replacerList = new Dictionary<string, string>();

      try
      {
        // create a new XmlReader
        using (var reader = XmlReader.Create(stream))
        {
          // move to the content of the xml-document
          reader.MoveToContent();

          while (reader.Read())
          {
            if (reader.NodeType == XmlNodeType.Element)
            {
              var id = reader.GetAttribute(Constants.AttributeId);
              var value = reader.GetAttribute(Constants.AttributeText);
              var lang = reader.GetAttribute(Constants.AttributeLanguage);

              if (!string.IsNullOrEmpty(id) && !string.IsNullOrEmpty(value))
              {
                // The first entry for an id is the default; later entries replace it only when
                // their language tag matches the current language.
                if (!_replacerList.ContainsKey(id))
                {
                  _replacerList[id] = value;
                }
                else
                {
                  if (lang != null && _language.Equals(lang))
                  {
                    _replacerList[id] = value;
                  }
                }
              }
            }
          }
        }
      }
      catch (Exception)
      {
      }
    }


    public string this[string id]
    {
      get { return Get(id); }
    }


    public string Get(string id)
    {
      if (string.IsNullOrEmpty(id))
      {
        // Unknown or empty ids return the id itself, so missing keys show up as their names.
        return id;
      }

      if (!_replacerList.ContainsKey(id))
      {
        return id;
      }
      return _replacerList[id];
    }


    public bool GetAsBool(string id)
    {
      string value = Get(id);

      // A missing id compares the id text itself against Constants.True.
      return value.Equals(Constants.True);
    }


    public int GetAsInt(string id)
    {
      int value;

      if (int.TryParse(Get(id), out value))
      {
        return value;
      }
      else
      {
        // Zero for missing or non-numeric values.
        return 0;
      }
    }


    public void Set(string id, string value)
    {
      if (string.IsNullOrEmpty(id))
      {
        return;
      }

      if (!_replacerList.ContainsKey(id))
      {
        _replacerList.Add(id, value);
      }
      else
      {
        _replacerList[id] = value;
      }
    }


    public string ReplaceVariables(string text)
    {
      if (string.IsNullOrEmpty(text))
      {
        return text;
      }

      // check if variable character is contained
      if (text.IndexOf('@') == -1)
      {
        return text;
      }

      // Replacements run in dictionary order, so one key that is a prefix of another, such as
      // "@Name" and "@NameShort", can replace part of the longer one first.
      return _replacerList.Aggregate(text, (current, item) => current.Replace(Constants.VariableCharacter + item.Key, item.Value));
    }
  }
}
