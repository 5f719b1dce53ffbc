using System;

namespace EcResources
{
  /// <summary>
  /// Fixed names of this library: embedded resources, XML attributes and the log line layout.
  /// </summary>
  internal static class Constants
  {
    // Manifest names of embedded resources are SuiteNamespace + section + PathSeparator + file.
    internal const String SuiteNamespace = "EcResources.";
    internal const String PathSeparator = ".";
    internal const String SuiteName = "Suite";
    internal const String LexiconFileName = "Lexicon.xml";

    // Lexicon attributes.
    internal const String AttributeKey = "key";
    internal const String AttributeValue = "value";
    internal const String AttributeField = "field";

    // OEM data.
    internal const String DefaultLanguage = "en";
    internal const String OemFilesPath = "Oem";
    internal const String OemFilename = "Oem.xml";
    internal const String AttributeId = "id";
    internal const String AttributeText = "text";
    internal const String AttributeLanguage = "lang";
    internal const String True = "true";
    internal const String VariableCharacter = "@";

    // Log line: {0} level name, {1} time, {2} message.
    internal const String LoggerTemplate = "{1} {0} {2}";
    internal const String DateTimeFormat = "yyyy-MM-dd HH:mm:ss.fff";
  }
}
