using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using EcResources.Language;
using EcResources.Logger;
using System.Xml;

namespace EcResources
{
  /// <summary>
  /// Lazily created singleton that turns device emergency codes into messages using rules loaded
  /// from the EEC folder.
  /// </summary>
  public class EcEecManager
  {
    #region ctor and Singleton
    // Singleton
    private static EcEecManager _instance;

    /// <summary>
    /// Kept in file and document order; lookup returns the first matching entry.
    /// </summary>
    private readonly List<CEecError> _eclErrorList;


    /// <summary>
    /// Singleton.
    /// </summary>
    public static EcEecManager Instance
    {
      get { return _instance ?? (_instance = new EcEecManager()); }
    }


    /// <summary>
    /// Constructor.
    /// </summary>
    private EcEecManager()
    {
      _eclErrorList = new List<CEecError>();
    }
    #endregion

    
    /// <summary>
    /// Internal error class container
    /// </summary>
    private class CEecError
    {
      /// <summary>
      /// Emergency Error Code
      /// </summary>
      public ushort ErrorCode;

      /// <summary>
      /// Vendor Id
      /// </summary>
      public uint? VendorId;

      /// <summary>
      /// Product Code
      /// </summary>
      public uint? ProductCode;

      /// <summary>
      /// Revision No.
      /// </summary>
      public uint? RevisionNo;

      /// <summary>
      /// Error Message for this Error Code
      /// </summary>
      public string Message;

      /// <summary>
      /// Language element for this error code
      /// </summary>
      public int TextId;
    }


    /// <summary>
    /// External error class container
    /// </summary>
    public class EmergencyError
    {
      /// <summary>
      /// Emergency Error Code
      /// </summary>
      public ushort ErrorCode;

      /// <summary>
      /// Error Register
      /// </summary>
      public byte ErrorRegister;

      /// <summary>
      /// Seperate Data
      /// </summary>
      public byte[] Data;

      /// <summary>
      /// Station Address
      /// </summary>
      public ushort StationAddress;

      /// <summary>
      /// Vendor Id
      /// </summary>
      public uint VendorId;

      /// <summary>
      /// Product Code
      /// </summary>
      public uint ProductCode;

      /// <summary>
      /// Revision No.
      /// </summary>
      public uint RevisionNo;
    }



    /// <summary>
    /// Get user text for emergency code
    /// </summary>
    /// <param name="eec">Emergency Error Code</param>
    /// <returns>Language specific emergency error message</returns>
    public string GetErrorMessage(EmergencyError eec)
    {
      // Look for Emergency Error
      foreach (CEecError ece in _eclErrorList)
      {
        // Rules are tried in list order, so a broad rule listed before a specific one hides the
        // specific one.
        if (ece.ErrorCode == eec.ErrorCode)
        {
          // A null VendorId, ProductCode or RevisionNo on a rule acts as a wildcard for that
          // field.
          if (ece.VendorId != null && (ece.VendorId != eec.VendorId))
          {
            continue;
          }
          else if (ece.ProductCode != null && (ece.ProductCode != eec.ProductCode))
          {
            continue;
          }
          else if (ece.RevisionNo != null && (ece.RevisionNo != eec.RevisionNo))
          {
            continue;
          }

          string msg;
          
          // check if language specific entry is available from language file
          if (ece.TextId > 0)
          {
            // translate it with the language manager
            msg = EcLanguageManager.Instance[ece.TextId].Text;
          }
          else
          {
            // Message comes from the optional Text attribute and may be null.
            msg = ece.Message;
          }

          // An empty message skips this rule and the search continues with the next matching
          // entry.
          if (!String.IsNullOrEmpty(msg))
          {
            // Up to five data bytes are passed to the format; missing bytes are zero. Format
            // placeholders: {0} station, {1} code, {2} register, {3}..{7} data bytes.
            byte[] eecData = new byte[5];

            if (eec.Data != null)
            {
              // Data longer than five bytes throws IndexOutOfRangeException here.
              for (int i = 0; i < eec.Data.Length; i++)
              {
                eecData[i] = eec.Data[i];
              }
            }

            return String.Format(msg, eec.StationAddress, eec.ErrorCode, eec.ErrorRegister,
                eecData[0], eecData[1], eecData[2], eecData[3], eecData[4]);
          }
        }
      }

      // Null means no rule produced a message for this code and device.
      return null;
    }


    /// <summary>
    /// Loads all emergency error codes. All files within the EEC directory 
    /// are read.
    /// </summary>
    /// <returns>True if file successfully read, else <strong> false</strong> if an error occurred.</returns>
    public bool Load()
    {
      try
      {
        // Clearing first means a failed reload leaves the table partly filled or empty.
        _eclErrorList.Clear();

        var setEecFiles = EcFileManager.GlobalResFileIo.GetEecSet();

        if (setEecFiles == null)
        {
          return false;
        }

        foreach (var eecFile in setEecFiles)
        {
          Stream eecFileReader = EcFileManager.GlobalResFileIo.GetReadEecStream(eecFile);

          if (eecFileReader != null)
          {
            // ReadEecFile logs and swallows its own errors, so one bad file does not stop the
            // others.
            ReadEecFile(eecFileReader, eecFile);

            EcFileManager.GlobalResFileIo.ReleaseStream(eecFileReader);
          }
        }
      }
      catch (Exception exception)
      {
        LogManager.GlobalLogger.LogException("Exception when loading EEC Lookup Table.", exception);

        return false;
      }


      return true;
    }  // Load


    /// <summary>
    /// Read EEC file
    /// </summary>
    /// <param name="eecFileReader">File reader</param>
    /// <param name="eecFilename">File name</param>
    private void ReadEecFile(Stream eecFileReader, String eecFilename)
    {
      try
      {
        // create a new XmlReader
        using (var reader = XmlReader.Create(eecFileReader))
        {
          // move to the content of the xml-document
          reader.MoveToContent();

          while (reader.Read())
          {
            // only child elements, not the "EmergencyErrorCodes" element
            if ((reader.NodeType != XmlNodeType.Element) || (reader.Name != "EmergencyError"))
            {
              continue;
            }

            CEecError ece = new CEecError();

            // Vendor Id
            string vendorId = reader.GetAttribute("VendorId");

            if (!String.IsNullOrEmpty(vendorId))
            {
              // Vendor, product and revision ids are parsed as decimal, unlike the hexadecimal
              // ErrorCode.
              ece.VendorId = uint.Parse(vendorId);
            }

            // Product Code
            string productCode = reader.GetAttribute("ProductCode");

            if (!String.IsNullOrEmpty(productCode))
            {
              ece.ProductCode = uint.Parse(productCode);
            }

            // Revision No.
            string revisionNo = reader.GetAttribute("RevisionNo");

            if (!String.IsNullOrEmpty(revisionNo))
            {
              ece.RevisionNo = uint.Parse(revisionNo);
            }

            // Error Code
            string errorCode = reader.GetAttribute("ErrorCode");

            if (!String.IsNullOrEmpty(errorCode))
            {
              // Hexadecimal without prefix, e.g. "8130" gives 0x8130; a "0x" prefix fails to parse
              // and aborts the rest of the file.
              ece.ErrorCode = ushort.Parse(errorCode, NumberStyles.HexNumber);
            }

            // Default message
            ece.Message = reader.GetAttribute("Text");

            // id for language file
            string textId = reader.GetAttribute("TextId");

            if (!String.IsNullOrEmpty(textId))
            {
              ece.TextId = int.Parse(textId);
            }

            // Entries parsed before a parse error in the same file stay in the list.
            _eclErrorList.Add(ece);
          }
        }
      }
      catch (System.Exception exception)
      {
        LogManager.GlobalLogger.LogException(String.Format("Exception when loading Eec File {0}.", eecFilename), exception);
      }
    }
  }
}
