/*
 * Builds an HTML report of one or more devices' slave topology and input and output process
 * images, optionally with a diagnostic statistic report, and can save it to a file.
 * GenerateTopology and GenerateDiagStatistic pick a translator. _GenerateTopologyInternal then
 * clears the element list and the static merge records, adds a project info table and tables for
 * each device, and calls Print. Every table goes through _PrintStringTableInternal, which first
 * measures rows to find page breaks and then rebuilds those pages as Block elements. Print turns
 * the collected blocks into HtmlContent, which the Export methods write with File.WriteAllText.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Resources = SeldaLor.Properties.Resources;

namespace SeldaLor
{
  /// <summary>
  /// HTML export
  /// </summary>
  public class EcExportHtml
  {
    /// <summary>
    /// Bit flags read through _HasFlag. EImageData adds an image placeholder block after each
    /// device's tables. ESinglePage turns off the 950-height page split, so each table stays on one
    /// page.
    /// </summary>
    [Flags]
    public enum EFlags
    {
      ENone = 0,
      EImageData = 1 << 0,
      ESinglePage = 1 << 1,
    }
    
    /// <summary>
    /// Keys for the captions the report prints; DefaultTranslator maps every code except EUnknown
    /// to its own resource string.
    /// </summary>
    public enum EMsgCode
    {
      EUnknown,
      EMsgTitleTopology,
      EMsgTitleDiagStatistic,
      EMsgMaster,
      EMsgSlaves,
      EMsgSlavesPart,
      EMsgTopology,
      EMsgTopologyPart,
      EMsgTopologyAddress,
      EMsgTopologyName,
      EMsgTopologyType,
      EMsgTopologyPorts,
      EMsgProjectInfo,
      EMsgProjectInfoName,
      EMsgProjectInfoValue,
      EMsgInfoProjectName,
      EMsgInfoProgramVersion,
      EMsgInfoPrintDate,
      EMsgInfoProjectNameUnknown,
      EMsgInputProcessImage,
      EMsgInputProcessImagePart,
      EMsgOutputProcessImage,
      EMsgOutputProcessImagePart,
      EMsgProcessImageName,
      EMsgProcessImageOffset,
      EMsgProcessImageDatatype,
      EMsgProcessImageSize,
    }
    
    /// <summary>
    /// GenerateTopology and GenerateDiagStatistic ask EcTranslatorManager for an object of this
    /// type and use DefaultTranslatorInstance when the result is null or is not an ITranslator.
    /// </summary>
    public interface ITranslator : EcResources.EcTranslatorManager.ITranslator
    {
      string Get(EMsgCode msgCode);
    }
    
    /// <summary>
    /// Fallback translator used when the manager yields none; it holds no state, so one instance
    /// serves every export.
    /// </summary>
    public static readonly ITranslator DefaultTranslatorInstance = new DefaultTranslator();
    
    public class DefaultTranslator : ITranslator
    {
      public string Get(EMsgCode code)
      {
        return _GetEnglish(code);
      }
      
      /// <summary>
      /// EUnknown, or any value outside the enum, reaches the default case and returns EMsgNoString
      /// rather than throwing.
      /// </summary>
      private static string _GetEnglish(EMsgCode code)
      {
        switch (code)
        {
          case EMsgCode.EMsgTitleTopology:            return Resources.EMsgTitleTopology;
          case EMsgCode.EMsgTitleDiagStatistic:       return Resources.EMsgTitleDiagStatistic;
          case EMsgCode.EMsgMaster:                   return Resources.EMsgMaster;
          case EMsgCode.EMsgSlaves:                   return Resources.EMsgSlaves;
          case EMsgCode.EMsgSlavesPart:               return Resources.EMsgSlavesPart;
          case EMsgCode.EMsgTopology:                 return Resources.EMsgTopology;
          case EMsgCode.EMsgTopologyPart:             return Resources.EMsgTopologyPart;
          case EMsgCode.EMsgTopologyAddress:          return Resources.EMsgTopologyAddress;
          case EMsgCode.EMsgTopologyName:             return Resources.EMsgTopologyName;
          case EMsgCode.EMsgTopologyType:             return Resources.EMsgTopologyType;
          case EMsgCode.EMsgTopologyPorts:            return Resources.EMsgTopologyPorts;
          case EMsgCode.EMsgProjectInfo:              return Resources.EMsgProjectInfo;
          case EMsgCode.EMsgProjectInfoName:          return Resources.EMsgProjectInfoName;
          case EMsgCode.EMsgProjectInfoValue:         return Resources.EMsgProjectInfoValue;
          case EMsgCode.EMsgInfoProjectName:          return Resources.EMsgInfoProjectName;
          case EMsgCode.EMsgInfoProgramVersion:       return Resources.EMsgInfoProgramVersion;
          case EMsgCode.EMsgInfoPrintDate:            return Resources.EMsgInfoPrintDate;
          case EMsgCode.EMsgInfoProjectNameUnknown:   return Resources.EMsgInfoProjectNameUnknown;
          case EMsgCode.EMsgInputProcessImage:        return Resources.EMsgInputProcessImage;
          case EMsgCode.EMsgInputProcessImagePart:    return Resources.EMsgInputProcessImagePart;
          case EMsgCode.EMsgOutputProcessImage:       return Resources.EMsgOutputProcessImage;
          case EMsgCode.EMsgOutputProcessImagePart:   return Resources.EMsgOutputProcessImagePart;
          case EMsgCode.EMsgProcessImageName:         return Resources.EMsgProcessImageName;
          case EMsgCode.EMsgProcessImageOffset:       return Resources.EMsgProcessImageOffset;
          case EMsgCode.EMsgProcessImageDatatype:     return Resources.EMsgProcessImageDatatype;
          case EMsgCode.EMsgProcessImageSize:         return Resources.EMsgProcessImageSize;
          default:                                    return Resources.EMsgNoString;
        }
      }
    }
    
    /// <summary>
    /// Blocks for the current export, in print order. It is cleared at the start of
    /// _GenerateTopologyInternal and read by Print, which renders only Block objects.
    /// </summary>
    private readonly List<object> _Elements = new List<object>();
    
    /// <summary>
    /// Result of the last Print call; null until the first one. A generation that stops before
    /// Print, for example on a cancelled progress bar, leaves the previous content in place.
    /// </summary>
    private string   _HtmlContent;
    /// <summary>
    /// Set only by GenerateTopology and GenerateDiagStatistic. _GetMsgString reads it, so the
    /// public Print* methods need one of those calls to have run first.
    /// </summary>
    private ITranslator _Translator;
    
    private EFlags _Flags;
    /// <summary>
    /// Read through _HasFlag while the tables are built, so it must be set before GenerateTopology
    /// or GenerateDiagStatistic is called.
    /// </summary>
    public  EFlags Flags
    {
      get
      {
        return _Flags;
      }
      set
      {
        _Flags = value;
      }
    }

    /// <summary>
    /// Project path shown in the header table; when it is null, the generators pass
    /// Resources.NoName instead.
    /// </summary>
    private string _CurrentFilename;
    public  string CurrentFilename
    {
      get
      {
        return _CurrentFilename;
      }
      set
      {
        _CurrentFilename = value;
      }
    }
    
    public string HtmlContent
    {
      get
      {
        return _HtmlContent;
      }
    }
    
    /// <summary>
    /// Exports the topology
    /// </summary>
    /// <param name="devices">List of EcDevices</param>
    /// <param name="fileName">File</param>
    public bool ExportTopology(List<EcDevice> devices, string fileName)
    {
      // When Assert returns true the export stops with false; every argument check in this class
      // follows the same pattern.
      if (EcResources.Logger.InternalError.Assert( devices  != null, Resources.EcExportHtml_ReferenceEmpty ))
      {
        return false;
      }
      if (EcResources.Logger.InternalError.Assert( fileName != null, Resources.EcExportHtml_Filename      ))
      {
        return false;
      }
      
      // Builds HtmlContent first; a false result, from a null list or a cancelled progress bar,
      // means no file is written.
      if (!GenerateTopology(devices))
      {
        return false;
      }

      //Save the file
      File.WriteAllText(fileName, HtmlContent);
      return true;
    }
    
    /// <summary>
    /// Builds HtmlContent without writing a file. Returns false for a null list or when the
    /// progress bar is cancelled.
    /// </summary>
    public bool GenerateTopology(List<EcDevice> devices)
    {
      if (EcResources.Logger.InternalError.Assert( devices != null, Resources.EcExportHtml_DeviceListEmpty ))
      {
        return false;
      }
      
      // The lookup runs on every generation, so a translator registered between exports is picked
      // up by the next one.
      _Translator = EcResources.EcTranslatorManager.Instance.Get(typeof(ITranslator)) as ITranslator;
      if (_Translator == null)
      {
        _Translator = DefaultTranslatorInstance;
      }
      
      // CurrentFilename is never passed as null here, so PrintHeaderInfo's unknown-project caption
      // is not reached on this path.
      if (!_GenerateTopologyInternal(devices, CurrentFilename ?? Resources.NoName))
      {
        return false;
      }

      return true;
    }
    
    /// <summary>
    /// Same flow as ExportTopology, but for one device together with its diagnostic report.
    /// </summary>
    public bool ExportDiagStatistic(EcDevice device, EcDeviceDiagStatistic.Report report, string fileName)
    {
      if (EcResources.Logger.InternalError.Assert( device   != null, Resources.EcExportHtml_DeviceEmpty ))
      {
        return false;
      }
      if (EcResources.Logger.InternalError.Assert( report   != null, Resources.EcExportHtml_ReportEmpty ))
      {
        return false;
      }
      if (EcResources.Logger.InternalError.Assert( fileName != null, Resources.EcExportHtml_Filename      ))
      {
        return false;
      }
      
      if (!GenerateDiagStatistic(device, report))
      {
        return false;
      }

      //Save the file
      File.WriteAllText(fileName, HtmlContent);
      return true;
    }
    
    /// <summary>
    /// Same translator setup as GenerateTopology; the report's tables are added after the device's
    /// own tables.
    /// </summary>
    public bool GenerateDiagStatistic(EcDevice device, EcDeviceDiagStatistic.Report report)
    {
      if (EcResources.Logger.InternalError.Assert( device   != null, Resources.EcExportHtml_DeviceEmpty ))
      {
        return false;
      }
      if (EcResources.Logger.InternalError.Assert( report   != null, Resources.EcExportHtml_ReportEmpty ))
      {
        return false;
      }
      
      _Translator = EcResources.EcTranslatorManager.Instance.Get(typeof(ITranslator)) as ITranslator;
      if (_Translator == null)
      {
        _Translator = DefaultTranslatorInstance;
      }
      
      if (!_GenerateDiagStatisticInternal(device, CurrentFilename ?? Resources.NoName, report))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Exports the diagnose statistics
    /// </summary>
    /// <param name="device">Reference to the device</param>
    /// <param name="projectFile">Reference to project file</param>
    /// <param name="report">Reference to diagnose statistic</param>
    private bool _GenerateDiagStatisticInternal(EcDevice device, string projectFile, EcDeviceDiagStatistic.Report report)
    {
      // A diagnostic export is a topology export of a single-device list, with the report passed
      // along.
      return _GenerateTopologyInternal(new List<EcDevice>() { device }, projectFile, report);
    }
    
    /// <summary>
    /// Exports the topology and diagnose statistics
    /// </summary>
    /// <param name="devices">List of references to the devices</param>
    /// <param name="projectFile">Reference to project file</param>
    /// <param name="report">Optinal reference to diagnose statistic</param>
    private bool _GenerateTopologyInternal(List<EcDevice> devices, string projectFile, EcDeviceDiagStatistic.Report report = null)
    {
      // Both must be emptied before building. Otherwise _Elements would keep the previous export's
      // pages, and the static merge records would keep growing and be searched again for every
      // cell.
      _Elements.Clear();
      Table.ClearMergeRecords();
      
      var self = this;

      // Extra rows for the project info table: the rows of the image-data-header statistic, then
      // those of the issues statistic, each only when its data is a CsvTable.
      // _ExportTopologyWorkerDevice skips these two statistics, so their rows appear only here.
      string[][] addHeaderInfo = null;
      if (report != null)
      {
        var addinfoRows = new List<string[]>();
        
        var reportBasic = report.Statistics.FirstOrDefault(r => r.Name.Equals(Resources.EcDeviceDiagStatistic_DiagImageDataHeader));
        if (reportBasic != null)
        {
          if (reportBasic.Data is EcDeviceDiagStatistic.CsvTable)
          {
            addinfoRows.AddRange(((EcDeviceDiagStatistic.CsvTable)reportBasic.Data).Rows);
          }
        }
        
        var reportIssues = report.Statistics.FirstOrDefault(r => r.Name.Equals(Resources.EcDeviceDiagStatistic_DiagIssues));
        if (reportIssues != null)
        {
          if (reportIssues.Data is EcDeviceDiagStatistic.CsvTable)
          {
            addinfoRows.AddRange(((EcDeviceDiagStatistic.CsvTable)reportIssues.Data).Rows);
          }
        }
        
        // Left null rather than empty when neither statistic gives rows, so PrintHeaderInfo
        // appends nothing.
        if (addinfoRows.Count > 0)
        {
          addHeaderInfo = addinfoRows.ToArray();
        }
      }
      
      // One step for the header table plus one per device. When Update returns false the method
      // returns false before Print, so HtmlContent is not rebuilt.
      using (var progBar = EcEniEngine.EcProgressBar.Create(devices.Count + 1))
      {
        // The diagnostic title is used whenever a report is given; ProductName fills the title's
        // format item.
        string title = string.Format(report != null ? _GetMsgString (EMsgCode.EMsgTitleDiagStatistic) : _GetMsgString (EMsgCode.EMsgTitleTopology), EcDefaultSettings.ProductName );

        self.PrintHeaderInfo(title, projectFile, EcEniEngine.EcEniEngineDefaults.ExecutableVersionString, addHeaderInfo);
        if (!progBar.Update())
        {
          return false;
        }
        foreach (EcDevice device in devices)
        {
          // Masters are labelled A1, A2 and so on by list position. IndexOf finds the first match,
          // so a device listed twice carries the first position's label both times.
          var mastername = string.Format("A{0}", devices.IndexOf( device ) + 1);
          _ExportTopologyWorkerDevice(device, mastername, report);
          if (!progBar.Update())
          {
            return false;
          }
        }
      }
      
      // Rendering happens once, after every block has been collected.
      self.Print();
      return true;
    }

    /// <summary>
    /// Adds one device's tables in a fixed order: slave list, input image, output image, the
    /// optional image placeholder, then each remaining report statistic whose data is a CsvTable.
    /// </summary>
    private void _ExportTopologyWorkerDevice(EcDevice device, string mastername, EcDeviceDiagStatistic.Report report)
    {
      var self = this;
        
      self.PrintSlaveList( device, mastername );
      self.PrintProcessImage( device, true  ); // Print input  process image
      self.PrintProcessImage( device, false ); // Print output process image

      // Print recognises this block by its exact string and writes the image section resources in
      // its place.
      if (_HasFlag (EFlags.EImageData))
      {
        var imageEntry = new Block();
        imageEntry.Content = "Not implemented";
        _Elements.Add(imageEntry);
      }
      
      if (report != null)
      {
        foreach (var statistic in report.Statistics)
        {
          // These two statistics were already merged into the project info table.
          if (!statistic.Name.Equals(Resources.EcDeviceDiagStatistic_DiagImageDataHeader) &&
              !statistic.Name.Equals(Resources.EcDeviceDiagStatistic_DiagIssues      ))
          {
            var header1 = statistic.Name;
            // Caption for continuation pages; _PrintStringTableInternal formats it with the page
            // number.
            var header2 = header1 + " part";

            var tableReport = statistic.Data as EcDeviceDiagStatistic.CsvTable;
            if (tableReport != null)
            {
              // A copy of the row list, so the header can be placed at index 0, where
              // _PrintStringTableInternal expects the column labels. Without a Header, the first
              // data row serves as the label row.
              var dataRows = tableReport.Rows.ToList();
              if (tableReport.Header != null)
              {
                dataRows.Insert(0, tableReport.Header);
              }
              
              // Each nonzero preferred width is appended to the matching label after the Colspan
              // resource. _PrintStringTableInternal parses the integer after a label's first ';'
              // as a column width. Indexes beyond the label row's length are skipped.
              if (tableReport.PreferredHeaderWidth != null)
              {
                for (var index = 0; index < tableReport.PreferredHeaderWidth.Length; index++)
                {
                  if (tableReport.PreferredHeaderWidth[index] != 0 &&
                      index < dataRows[0].Length)
                  {
                    dataRows[0][index] += Resources.EcDeviceDiagStatistic_Colspan + tableReport.PreferredHeaderWidth[index];
                  }
                }
              }
              
              // PrintStringTable forwards the table with no title and no master caption, so only
              // the section caption shows.
              self.PrintStringTable( header1, header2, dataRows );
            }
          }
        }
      }
    }
    
    /// <summary>
    /// Needs _Translator set by GenerateTopology or GenerateDiagStatistic.
    /// </summary>
    private string _GetMsgString(EMsgCode code)
    {
      return _Translator.Get(code);
    }

    /// <summary>
    /// Rebuilds _HtmlContent from scratch: a fixed style sheet, then each Block in _Elements in
    /// order. A Block holding a Table adds its HTML and a paragraph break. A Block holding the
    /// placeholder string adds the image section resources. Any other content adds nothing.
    /// </summary>
    public void Print()
    {
      _HtmlContent =  "";
      _HtmlContent += "<html>";
      _HtmlContent += "<head>";
      _HtmlContent += "<style>";
      _HtmlContent += "  html, body, div, label, div>label, span, p {";
      _HtmlContent += "    font-size: 12px;";
      _HtmlContent += "  }";
      _HtmlContent += "  html, body {";
      _HtmlContent += "    display: block;";
      _HtmlContent += "    margin: 0;";
      _HtmlContent += "  }";
      _HtmlContent += "  div {";
      _HtmlContent += "    margin-top: 10px;";
      _HtmlContent += "    margin-bottom: 30px;";
      _HtmlContent += "  }";
      _HtmlContent += "</style>";
      _HtmlContent += "</head>";

      _HtmlContent += "<body>";
      
      foreach (object obj in _Elements)
      {
        if (obj is Block)
        {
          Block g = (Block)obj;
          if (g.Content is Table)
          {
            Table tbl = (Table)g.Content;
            _HtmlContent += tbl.ToHtml();
            _HtmlContent += "<p />";
          }
          if (g.Content is string && ((string)g.Content).Equals("Not implemented"))
          {
            _HtmlContent += Resources.EcExportHtml_ImageSection1;
            _HtmlContent += Resources.EcExportHtml_ImageSection2;
            _HtmlContent += Resources.EcExportHtml_ImageSection3;
            _HtmlContent += Resources.EcExportHtml_ImageSection3;
            _HtmlContent += Resources.EcExportHtml_TrEnd;
            _HtmlContent += Resources.EcExportHtml_TrStart;
            _HtmlContent += Resources.EcExportHtml_ImageSection3;
            _HtmlContent += Resources.EcExportHtml_ImageSection4;
            _HtmlContent += Resources.EcExportHtml_ImageSection5;
            _HtmlContent += Resources.EcExportHtml_TrStart;
            _HtmlContent += Resources.EcExportHtml_ImageSection6;
            _HtmlContent += Resources.EcExportHtml_ImageSection7;
            _HtmlContent += Resources.EcExportHtml_ImageSection8;
            _HtmlContent += Resources.EcExportHtml_TrEnd;
            _HtmlContent += Resources.EcExportHtml_ImageSection9;
            _HtmlContent += Resources.EcExportHtml_ImageSection10;
            _HtmlContent += Resources.EcExportHtml_TrEnd;
            _HtmlContent += Resources.EcExportHtml_TrStart;
            _HtmlContent += Resources.EcExportHtml_ImageSection10;
            _HtmlContent += Resources.EcExportHtml_ImageSection4;
            _HtmlContent += Resources.EcExportHtml_ImageSection11;
            _HtmlContent += Resources.EcExportHtml_TrStart;
            _HtmlContent += Resources.EcExportHtml_ImageSection4;
            _HtmlContent += Resources.EcExportHtml_ImageSection12;
            _HtmlContent += Resources.EcExportHtml_ImageSection8;
            _HtmlContent += Resources.EcExportHtml_TrEnd;
            _HtmlContent += Resources.EcExportHtml_TableEnd;
            _HtmlContent += Resources.EcExportHtml_ImageSection8;
            _HtmlContent += Resources.EcExportHtml_TrEnd;
            _HtmlContent += Resources.EcExportHtml_TableEnd;
            _HtmlContent += Resources.EcExportHtml_ImageSection8;
            _HtmlContent += Resources.EcExportHtml_ImageSection3;
            _HtmlContent += Resources.EcExportHtml_TrEnd;
            _HtmlContent += Resources.EcExportHtml_ImageSection2;
            _HtmlContent += Resources.EcExportHtml_ImageSection3;
            _HtmlContent += Resources.EcExportHtml_ImageSection3;
            _HtmlContent += Resources.EcExportHtml_TrEnd;
            _HtmlContent += Resources.EcExportHtml_TableEnd;
          }
        }
      }
      
      //Close HTML-Tags
      _HtmlContent += "</body>";
      _HtmlContent += "</html>";
    }
    
    /// <summary>
    /// Builds the project info table from a label row, the project file name, the program version
    /// and the current date, followed by any extra rows. The table is printed with the title shown
    /// and the master caption hidden.
    /// </summary>
    public void PrintHeaderInfo(string title, string projectFile, string programVersion, string[][] addHeaderInfo)
    {
      // Get project file
      string projectJustFile = _GetMsgString( EMsgCode.EMsgInfoProjectNameUnknown );
      // Only the text after the last backslash is shown: dir\plant.xml gives plant.xml, and a name
      // with no backslash is kept whole.
      if (projectFile != null)
      {
        var index  = projectFile.LastIndexOf('\\');
        projectJustFile = index == -1 ? projectFile : projectFile.Substring(index + 1);
      }
      
      // Row 0 supplies the column labels for _PrintStringTableInternal; the date is taken from
      // DateTime.Now when this method runs.
      var headerInfo = new List<string[]>() {
        new string[] { _GetMsgString( EMsgCode.EMsgProjectInfoName  ) + Resources.EcExportHtml_Separator, _GetMsgString( EMsgCode.EMsgProjectInfoValue  ) + Resources.EcExportHtml_Separator },
        new string[] { _GetMsgString( EMsgCode.EMsgInfoProjectName  ), projectJustFile },
        new string[] { _GetMsgString( EMsgCode.EMsgInfoProgramVersion ), programVersion },
        new string[] { _GetMsgString( EMsgCode.EMsgInfoPrintDate    ), DateTime.Now.ToString(Resources.EcExportHtml_DateFormat) },
      };
      
      // Extra rows are appended as the same array objects, so the paging step matches them by
      // reference.
      if(addHeaderInfo != null)
      {
        foreach(string[] row in addHeaderInfo)
        {
          headerInfo.Add(row);
        }
      }

      // Both headers are the same caption, so continuation pages repeat it, with the page number
      // filled in where the caption has a {0} item.
      _PrintStringTableInternal(_GetMsgString( EMsgCode.EMsgProjectInfo ),
                                _GetMsgString( EMsgCode.EMsgProjectInfo ), headerInfo, title, null, null);
    }

    /// <summary>
    /// Keeps the first length characters and appends the ellipsis resource. With length 60, a
    /// 75-character name keeps its first 60 characters; a string at or under the limit is returned
    /// unchanged.
    /// </summary>
    private string _Sub(string input, int length)
    {
      if (input.Length <= length)
      {
        return input;
      }
      return input.Substring(0, length) + Resources.EcExportHtml_Ellipsis;
    }

    /// <summary>
    /// Labels written into the slave rows, with the backplane port labelled Port_E. _GetSlave
    /// matches port strings by these prefixes, so changing a label changes which ports are listed.
    /// </summary>
    private static string _GetPortName (EcEniEngine.EcEniSlave.SlavePort.PortName name)
    {
      if (name == EcEniEngine.EcEniSlave.SlavePort.PortName.EPortA)
        return "Port_A";
      else if (name == EcEniEngine.EcEniSlave.SlavePort.PortName.EPortB)
        return "Port_B";
      else if (name == EcEniEngine.EcEniSlave.SlavePort.PortName.EPortC)
        return "Port_C";
      else if (name == EcEniEngine.EcEniSlave.SlavePort.PortName.EPortD)
        return "Port_D";
      else if (name == EcEniEngine.EcEniSlave.SlavePort.PortName.EPortBackplane)
        return "Port_E";
      return "Unknown port name!";
    }

    /// <summary>
    /// Appends one row per slave in bus order. Each slave's row is followed directly by rows for
    /// its MDP modules.
    /// </summary>
    private void _GetSlave(EcDevice device, List<SlaveRow> _slaveList)
    {
      foreach (EcSlave slave in device.ProcessImage.GetSlavesInBusOrder())
      {
        SlaveRow slaveItem = new SlaveRow();
        _slaveList.Add(slaveItem);
        slaveItem.addr = slave.Address.ToString();
        slaveItem.name = _Sub(slave.Name, 60);
        slaveItem.type = slave.Type;

        // First collects 'Port_X: neighbour' for each port that has a connected slave, in the
        // slave's own port order.
        List<String> ports = new List<string>();
        foreach (var port in slave.Ports)
        {
          EcSlave connectedSlave = slave.GetConnectedSlave(port.Name);
          if (connectedSlave != null)
          {
            ports.Add(_GetPortName((EcEniEngine.EcEniSlave.SlavePort.PortName)port.Name) + ": " + connectedSlave.Name);
          }
        }
        // Then keeps only ports A to D, in that fixed order. For each it takes the first string
        // with that prefix and cuts it to 28 characters. A backplane connection collected above is
        // dropped at this point.
        List<EcEniEngine.EcEniSlave.SlavePort.PortName> portList = new List<EcEniEngine.EcEniSlave.SlavePort.PortName>()
        {
          EcEniEngine.EcEniSlave.SlavePort.PortName.EPortA,
          EcEniEngine.EcEniSlave.SlavePort.PortName.EPortB,
          EcEniEngine.EcEniSlave.SlavePort.PortName.EPortC,
          EcEniEngine.EcEniSlave.SlavePort.PortName.EPortD
        };

        foreach (var port in portList)
        {
          string portName = ports.FirstOrDefault<string>(portString => portString.StartsWith(_GetPortName(port)));
          if (portName != null)
          {
            slaveItem.Ports.Add(_Sub(portName, 28));
          }
        }

        // Mdp
        if (slave.IsSupportedByEniSlave(EcEniEngine.EcEniSlave.EFeature.EMdp))
        {
          EcGatewayMdp mdp = slave.Gateways.GetByType(EcEniEngine.EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
          if (mdp != null)
          {
            // Modules form a chain. Each module gets a Port_A entry naming the previous row, and
            // the previous row gets a Port_E entry naming the module. With modules M1 and M2 on
            // slave S: S lists Port_E: M1, M1 lists Port_A: S and Port_E: M2, and M2 lists Port_A:
            // M1.
            var parentModule = slaveItem;
            
            foreach (var slot in mdp.Slots)
            {
              // Created for every slot, but added to the list only when the slot has a module
              // entry.
              var mdpModuleItem = new SlaveRow();

              if (slot.ModuleEntry != null)
              {
                _slaveList.Add(mdpModuleItem);
                mdpModuleItem.addr = string.Format( Resources.EcExportHtml_MdpSlotNumber, slot.Nr );
                mdpModuleItem.name = _Sub(slot.ModuleEntry.Description, 60);
                mdpModuleItem.type = Resources.EcExportHtml_MdpModuleType + slot.Name;
                mdpModuleItem.Ports.Add (_GetPortName (EcEniEngine.EcEniSlave.SlavePort.PortName.EPortA) + ": " + parentModule.name);
                parentModule.Ports.Add (_GetPortName (EcEniEngine.EcEniSlave.SlavePort.PortName.EPortBackplane) + ": " + mdpModuleItem.name);
                parentModule = mdpModuleItem;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// Prints the slave table for one device: a label row, then one row per slave or module with
    /// address, name, type and ports.
    /// </summary>
    public void PrintSlaveList(EcDevice device, string masterAddress)
    {
      List<SlaveRow> slaveList = new List<SlaveRow>();
      _GetSlave(device, slaveList);
      
      List<string[]> slaves = new List<string[]>();
      // The i == 0 condition makes the loop run once even for a device without slaves, so the
      // label row is still added. The break then stops before slaveList[0] is read.
      for (int i=0; i<slaveList.Count || i == 0; i++)
      {
        if (i == 0)
        {
          slaves.Add(
            new string[] { _GetMsgString( EMsgCode.EMsgTopologyAddress) + Resources.EcExportHtml_Separator,
                           _GetMsgString( EMsgCode.EMsgTopologyName   ) + Resources.EcExportHtml_Separator,
                           _GetMsgString( EMsgCode.EMsgTopologyType   ) + Resources.EcExportHtml_Separator,
                           _GetMsgString( EMsgCode.EMsgTopologyPorts  ) + Resources.EcExportHtml_Separator} );
          if (slaveList.Count == 0) break;
        }
        SlaveRow slave = slaveList[i];
        // Ports are joined with ', ' after the StringBegin resource, in the order _GetSlave stored
        // them.
        string portsString = Resources.EcExportHtml_StringBegin;
        foreach (string port in slave.Ports)
        {
          if(portsString.Length > 0) portsString += ", ";
          portsString += port;
        }
        slaves.Add( new string[] { slave.addr, slave.name, slave.type, portsString } );
      }
      
      // For example, a device named Main with label A1 gives 'Main (A1)', which fills the master
      // caption on the first page.
      var slavesTitle = string.Format("{0} ({1})", device.Name, masterAddress);
      _PrintStringTableInternal(_GetMsgString( EMsgCode.EMsgSlaves     ),
                                _GetMsgString( EMsgCode.EMsgSlavesPart ),
                                slaves, null, slavesTitle, null );
    }

    /// <summary>
    /// Lists the device's process variables for one direction, input or output, and skips alignment
    /// entries. No table is added when no variable matches.
    /// </summary>
    public void PrintProcessImage(EcDevice device, bool inputImage)
    {
      List<EcEniEngine.EcEniSlaveVariables.Variable> variables = device.ProcessImage.GetDevice().GetProcessVariables();
      List<string[]> rows = new List<string[]>();
      foreach (EcEniEngine.EcEniSlaveVariables.Variable variable in variables)
      {
        if (!variable.IsAlignmentEntry && inputImage == variable.IsInput)
        {
          // Each row is built as one string, with the Colspan resource after each field. Trailing
          // ';' characters are then trimmed and the string is split on ';' into cells.
          string line = Resources.EcExportHtml_Empty;
          line = line + variable.FullName + Resources.EcDeviceDiagStatistic_Colspan;
          // Offset is passed to the offset format as Offset/8 and Offset%8; an Offset of 19 gives
          // 2 and 3.
          line += string.Format(Resources.EcExportHtml_OffsetFormat, variable.Offset / 8u, variable.Offset % 8u);
          line = line + variable.DataType + Resources.EcDeviceDiagStatistic_Colspan;
          line = line + variable.Size + Resources.EcDeviceDiagStatistic_Colspan;
          rows.Add(line.TrimEnd(new char[] { ';' }).Split(new char[] { ';' }));
        }
      }
      if (rows.Count == 0)
      {
        return;
      }
      
      // Labels are inserted only after the empty check, so a direction without variables leaves no
      // trace in the report.
      rows.Insert(0,
        new string[] { _GetMsgString( EMsgCode.EMsgProcessImageName     ) + Resources.EcExportHtml_SeparatorName,
                       _GetMsgString( EMsgCode.EMsgProcessImageOffset   ) + Resources.EcExportHtml_SeparatorOffset,
                       _GetMsgString( EMsgCode.EMsgProcessImageDatatype ) + Resources.EcExportHtml_Separator,
                       _GetMsgString( EMsgCode.EMsgProcessImageSize     ) + Resources.EcExportHtml_SeparatorSize } );
      
      EMsgCode headerCode = inputImage ? EMsgCode.EMsgInputProcessImage     : EMsgCode.EMsgOutputProcessImage;
      EMsgCode partCode   = inputImage ? EMsgCode.EMsgInputProcessImagePart : EMsgCode.EMsgOutputProcessImagePart;
      _PrintStringTableInternal(_GetMsgString( headerCode ),
                                _GetMsgString( partCode   ),
                                rows, null, null, null );
    }

    /// <summary>
    /// Caption cell used in the title layout. Unlike TextCell it can be hidden: Measure skips a
    /// hidden cell, and ToHtml replaces what its row has collected so far with the Empty resource.
    /// </summary>
    private class StyledCell
    {
      private string  _Content;
      public  string Content
      {
        get
        {
          return _Content;
        }
        set
        {
          _Content = value;
        }
      }

      private int _Span;
      public  int Span
      {
        get
        {
          return _Span;
        }
        set
        {
          _Span = value;
        }
      }
      
      private TextMode _Alignment;
      public  TextMode Alignment
      {
        get
        {
          return _Alignment;
        }
        set
        {
          _Alignment = value;
        }
      }

      private Visibility _Visibility;
      public  Visibility Visibility
      {
        get
        {
          return _Visibility;
        }
        set
        {
          _Visibility = value;
        }
      }

      /// <summary>
      /// Null content falls back to the default text resource. Quoted alignment wraps the result in
      /// the two break sequence resources; Plain leaves it bare.
      /// </summary>
      public string ToHtml()
      {
        string myLocal = this.Content != null ? WebUtility.HtmlEncode(this.Content) : Resources.EcExportHtml_DefaultText;

        // Newlines become HTML breaks. Content is HTML-encoded first.
        myLocal = myLocal.Replace("\n", Resources.EcExportHtmlBreak);

        if (this.Alignment == TextMode.Quoted)
        {
          myLocal = Resources.EcExportHtml_BreakSequence + myLocal + Resources.EcExportHtml_BreakSequenceEnd;
        }

        return myLocal;
      }
    }

    /// <summary>
    /// One line of the slave table. Ports is created in the constructor and cannot be replaced from
    /// outside, so it is never null.
    /// </summary>
    private class SlaveRow
    {
      private string                _Addr;
      private string                _Name;
      private string                _Type;
      private List<string>          _Ports;
      
      public string addr
      {
        get
        {
          return _Addr;
        }
        set
        {
          _Addr = value;
        }
      }
      
      public string name
      {
        get
        {
          return _Name;
        }
        set
        {
          _Name = value;
        }
      }
      
      public string type
      {
        get
        {
          return _Type;
        }
        set
        {
          _Type = value;
        }
      }
      
      public List<string> Ports
      {
        get
        {
          return _Ports;
        }
        private set
        {
          _Ports = value;
        }
      }

      public SlaveRow ()
      {
          Ports = new List<string>();
      }
    }

    /// <summary>
    /// Cell for column labels and values. It is always rendered, and for the same content and
    /// alignment it gives the same markup as StyledCell.
    /// </summary>
    private class TextCell
    {
      private string        _Content;
      private TextMode      _Alignment;
      
      public string Content
      {
        get
        {
          return _Content;
        }
        set
        {
          _Content                  = value;
        }
      }
      
      public TextMode Alignment
      {
        get
        {
          return _Alignment;
        }
        set
        {
          _Alignment                = value;
        }
      }

      public string ToHtml()
      {
        string myLocal = this.Content != null ? WebUtility.HtmlEncode(this.Content) : Resources.EcExportHtml_DefaultText;

        myLocal = myLocal.Replace("\n", Resources.EcExportHtmlBreak);

        if (this.Alignment == TextMode.Quoted)
        {
          myLocal = Resources.EcExportHtml_BreakSequence + myLocal + Resources.EcExportHtml_BreakSequenceEnd;
        }

        return myLocal;
      }
    }

    /// <summary>
    /// Quoted is set on captions and column labels; value cells keep Plain, the default.
    /// </summary>
    private enum TextMode
    {
      Plain, Quoted
    };

    private enum Visibility
    {
      Visible, Hidden
    }

    /// <summary>
    /// A null widthProperty is treated as automatic width by Table.ToHtml.
    /// </summary>
    private class ColumnSpec
    {
      private ColumnWidth _WidthProperty;
      
      public ColumnWidth widthProperty
      {
        get
        {
          return _WidthProperty;
        }
        set
        {
          _WidthProperty = value;
        }
      }
    }

    /// <summary>
    /// AutoWidth is a shared instance compared by reference in Table.ToHtml. A new ColumnWidth(-1)
    /// is therefore written as a fixed width of -1, not as automatic.
    /// </summary>
    private class ColumnWidth
    {
      private double _FixedPixel;
      public   double fixedPixel
      {
        get
        {
          return _FixedPixel;
        }
        set
        {
          _FixedPixel = value;
        }
      }
      public ColumnWidth(double fixedPix)
      {
        this.fixedPixel = fixedPix;
      }
      
      public static ColumnWidth AutoWidth = new ColumnWidth(-1);
    }

    /// <summary>
    /// In Table.ToHtml, minWidthProperty picks the row's opening tag. A row whose fixed value is
    /// below 5, such as the spacer rows built with 2, is not written at all.
    /// </summary>
    private class RowSpec
    {
      private ColumnWidth _MinWidthProperty;
      public ColumnWidth minWidthProperty
      {
        get
        {
          return _MinWidthProperty;
        }
        set
        {
          _MinWidthProperty = value;
        }
      }
      
    }

    /// <summary>
    /// Unit of output in _Elements; its Content is either a page Table or the image placeholder
    /// string.
    /// </summary>
    private class Block
    {
      private object _Content;
      public object Content
      {
        get
        {
          return _Content;
        }
        set
        {
          _Content = value;
        }
      }
      
      public void Finish()
      {
      }
    }

    /// <summary>
    /// Size in the units produced by GetPixelDataCount and summed by Table.Measure.
    /// </summary>
    private class Dimensions
    {
      private double _Width;
      private double _Height;
      public double Width
      {
        get
        {
          return _Width;
        }
        set
        {
          _Width = value;
        }
      }
      public double Height
      {
        get
        {
          return _Height;
        }
        set
        {
          _Height = value;
        }
      }
      public Dimensions(double width = 0D, double height = 0D)
      {
        this.Width  = width;
        this.Height = height;
      }
    }
     
    /// <summary>
    /// Grid whose cells can be StyledCell, TextCell or nested Table objects. Each cell's column,
    /// row and optional row span come from records in the static _GlobalList. FillMaps copies the
    /// records for this table's cells into three maps before Measure or ToHtml reads them.
    /// </summary>
    private class Table
    {
      private int _MaxWidth;
      private bool _UseMaxWidth;
      private List<ColumnSpec> _ColumnSpecs;
      private List<RowSpec> _RowSpecs;
      private List<object> _Cells;
      private Dimensions _Size;
      public int maxWidth
      {
        get
        {
          return _MaxWidth;
        }
        set
        {
          _MaxWidth = value;
        }
      }
      public bool useMaxWidth
      {
        get
        {
          return _UseMaxWidth;
        }
        set
        {
          _UseMaxWidth = value;
        }
      }
      public List<ColumnSpec> ColumnSpecs
      {
        get
        {
          return _ColumnSpecs;
        }
        set
        {
          _ColumnSpecs = value;
        }
      }
      public List<RowSpec> RowSpecs
      {
        get
        {
          return _RowSpecs;
        }
        set
        {
          _RowSpecs = value;
        }
      }
      public List<object> Cells
      {
        get
        {
          return _Cells;
        }
        set
        {
          _Cells = value;
        }
      }
      public Dimensions Size
      {
        get
        {
          return _Size;
        }
        set
        {
          _Size = value;
        }
      }

      /// <summary>
      /// Per-table views of _GlobalList keyed by cell object, rebuilt by FillMaps on each Measure
      /// and ToHtml.
      /// </summary>
      private readonly Dictionary<object, MergeRecord> _mapRowSpan = new Dictionary<object, MergeRecord>();
      private readonly Dictionary<object, MergeRecord> _mapColSpan = new Dictionary<object, MergeRecord>();
      private readonly Dictionary<object, MergeRecord> _mapContentSpan = new Dictionary<object, MergeRecord>();
      
      /// <summary>
      /// Property holds the resource key the record was created with, and is the only thing
      /// FillMaps uses to tell row-span, column and row records apart.
      /// </summary>
      private class MergeRecord
      {
        private string _Property;
        private object _Target;
        private int _Value;
        public  string Property
        {
          get
          {
            return _Property;
          }
          set
          {
            _Property = value;
          }
        }
        public  object Target
        {
          get
          {
            return _Target;
          }
          set
          {
            _Target = value;
          }
        }
        public  int Value
        {
          get
          {
            return _Value;
          }
          set
          {
            _Value = value;
          }
        }
      };
      
      /// <summary>
      /// Starts with empty specs, no cells and a zero size; Measure fills Size.
      /// </summary>
      public Table()
      {
        ColumnSpecs = new List<ColumnSpec>();
        RowSpecs = new List<RowSpec>();
        Cells = new List<object>();
        Size = new Dimensions(0D, 0D);
      }
      
      /// <summary>
      /// The record list is static, so it is shared by every Table and every export;
      /// _GenerateTopologyInternal clears it at the start of each run.
      /// </summary>
      public static void ClearMergeRecords()
      {
        _GlobalList.Clear();
      }
      
      /// <summary>
      /// The recorded value becomes the cell's rowspan attribute in ToHtml when it is above 1.
      /// </summary>
      public static void AddRowSpan(object obj, int noOfCells)
      {
        var rowSpan = new MergeRecord();
        
        rowSpan.Property = Resources.EcExportHtml_RowSpan;
        rowSpan.Target   = obj;
        rowSpan.Value    = noOfCells;
        
        _GlobalList.Add (rowSpan);
      }
      
      /// <summary>
      /// Despite the name, GetColSpan reads the recorded value as the cell's column index.
      /// </summary>
      public static void AddColumnSpan(object obj, int noOfCells)
      {
        var colSpan = new MergeRecord();
        
        colSpan.Property = Resources.EcExportHtml_ColSpan;
        colSpan.Target   = obj;
        colSpan.Value    = noOfCells;
        
        _GlobalList.Add (colSpan);
      }
      
      /// <summary>
      /// GetContentSpan reads the recorded value as the cell's row index.
      /// </summary>
      public static void AddOffset(object obj, int noOfCells)
      {
        var contentSpan = new MergeRecord();
        
        contentSpan.Property = Resources.EcExportHtml_ContentSpan;
        contentSpan.Target   = obj;
        contentSpan.Value    = noOfCells;
        
        _GlobalList.Add (contentSpan);
      }
      
      /// <summary>
      /// A cell without a row-span record spans one row, so no rowspan attribute is written for it.
      /// </summary>
      private int GetRowSpan (object obj)
      {
        if (_mapRowSpan.ContainsKey(obj))
        {
          return _mapRowSpan[obj].Value;
        }
        return 1;
      }
      
      /// <summary>
      /// A cell without a column record goes to column 0. The caption cells of the title layout
      /// rely on this, since they have no column record.
      /// </summary>
      private int GetColSpan (object obj)
      {
        if (_mapColSpan.ContainsKey(obj))
        {
          return _mapColSpan[obj].Value;
        }
        return 0; // must be 0
      }
      
      /// <summary>
      /// A cell without a row record goes to row 0.
      /// </summary>
      private int GetContentSpan (object obj)
      {
        if (_mapContentSpan.ContainsKey(obj))
        {
          return _mapContentSpan[obj].Value;
        }
        return 0; // must be 0
      }

      /// <summary>
      /// Records are matched by object reference, so each applies only to the exact cell it was
      /// added for.
      /// </summary>
      private static readonly List<MergeRecord> _GlobalList = new List<MergeRecord>();

      public void Finish()
      {
      }
      
      /// <summary>
      /// Takes the first record of each kind for each cell, so a cell given two column records
      /// keeps the first.
      /// </summary>
      private void FillMaps()
      {
        _mapRowSpan.Clear();
        _mapColSpan.Clear();
        _mapContentSpan.Clear();
        
        foreach (var element in Cells)
        {
          var o = element;
          
          // == on object compares references here.
          var rowSpan = _GlobalList.FirstOrDefault(ent => ent.Property.Equals(Resources.EcExportHtml_RowSpan) && ent.Target == o);
          if (rowSpan != null)
          {
            _mapRowSpan.Add(o, rowSpan);
          }
          
          var colSpan = _GlobalList.FirstOrDefault(ent => ent.Property.Equals(Resources.EcExportHtml_ColSpan) && ent.Target == o);
          if (colSpan != null)
          {
            _mapColSpan.Add(o, colSpan);
          }
          
          var contSpan = _GlobalList.FirstOrDefault(ent => ent.Property.Equals(Resources.EcExportHtml_ContentSpan) && ent.Target == o);
          if (contSpan != null)
          {
            _mapContentSpan.Add(o, contSpan);
          }
        }
      }
      
      private static int GetPixelDataCount (string str)
      {
        if (string.IsNullOrEmpty(str))
        {
          return 30;
        }
        
        int count = str.Count(c => c == '\n') + 1;
        if (count == 1 && str.Length > 40)
        {
          count = 2;
        }
        if (count > 2)
        {
          return count * 30  * 2;
        }
        return count * 30;
      }

      /// <summary>
      /// Height is the sum over rows of each row's tallest cell. Width sums each row's widest cell,
      /// with text counted as 10 and nested tables measured first. Rows without cells, like spacer
      /// rows, add 0. A label row and two short value rows give 30 + 0 + 30 + 0 + 30 = 90.
      /// </summary>
      public void Measure(Dimensions allowedTableSize)
      {
        FillMaps();
        
        // Reset first, because the paging step measures the same growing table again after every
        // added row.
        Size.Width = 0;
        Size.Height = 0;
        
        for (int y = 0; y < this.RowSpecs.Count; y++)
        {
          double maxColWidth = 0;
          double maxVarWidth = 0;
          for (int x = 0; x < this.ColumnSpecs.Count; x++)
          {
            foreach (var element in this.Cells)
            {
              // Only cells placed at row y, column x count for this step.
              if (GetContentSpan(element) != y || GetColSpan(element) != x) continue;

              if (element is StyledCell)
              {
                if (((StyledCell)element).Visibility == Visibility.Hidden)
                {
                  continue;
                }
                
                int tmpWidth = 10;

                if (tmpWidth > maxColWidth)
                {
                  maxColWidth = tmpWidth;
                }
                
                int tmpColSpanWidth = GetPixelDataCount (((StyledCell)element).Content);

                if (tmpColSpanWidth > maxVarWidth)
                {
                  maxVarWidth = tmpColSpanWidth;
                }
              }
              if (element is TextCell)
              {
                int w3 = 10;
                if (w3 > maxColWidth)
                {
                  maxColWidth = w3;
                }
                
                int tmpWidth = GetPixelDataCount (((TextCell)element).Content);

                if (tmpWidth > maxVarWidth)
                {
                  maxVarWidth = tmpWidth;
                }
              }
              // A nested table's size comes from a recursive Measure, which also refills that
              // table's own maps.
              if (element is Table)
              {
                Table td = (Table)element;
                              
                // Calculate first the table columns recursive
                td.Measure(allowedTableSize);

                double tmpWidth = td.Size.Width;
                if (tmpWidth > maxColWidth)
                {
                  maxColWidth = tmpWidth;
                }
                double tmpColSpanWidth = td.Size.Height;
                if (tmpColSpanWidth > maxVarWidth)
                {
                  maxVarWidth = tmpColSpanWidth;
                }
              }
            }
          }

          var size = this.Size;
          
          size.Width = size.Width + maxColWidth;
          size.Height = size.Height + maxVarWidth;
        }
      }

      /// <summary>
      /// Writes the opening tag from maxWidth and useMaxWidth, then each row's cells column by
      /// column, nested tables inline, and finally the closing resource.
      /// </summary>
      public string ToHtml()
      {
        FillMaps();
        
        string myLocal = Resources.EcExportHtml_TableTag;
        // With maxWidth 800, as on every page frame, the max-width resource is formatted with 800
        // and used as the opening tag's attribute text.
        if (this.maxWidth > 0)
        {
          myLocal = string.Format(Resources.EcExportHtml_TableMaxWidth, this.maxWidth);
        }


        string tableOpen = string.Format(Resources.EcExportHtml_TableStart, myLocal);
        if (this.useMaxWidth)
        {
          tableOpen = string.Format(Resources.EcExportHtml_TableUseMaxWidth, myLocal);
        }

        string local = tableOpen;
        
        for (int row = 0; row < this.RowSpecs.Count; row++)
        {
          string rowOpen = "";
          
          for (int column = 0; column < this.ColumnSpecs.Count; column++)
          {
            bool writtenColumn = false;
            
            foreach (object element in this.Cells)
            {
              int rowSpan = GetRowSpan(element);
              
              // The rowspan text is added to the cell's opening tag only when the span is above 1.
              string rowSpanString = rowSpan > 1 ? string.Format(Resources.EcExportHtml_TdRowSpanCount, rowSpan) : "";
              if (GetContentSpan(element) == row && GetColSpan(element) == column)
              {
                writtenColumn = true;
                
                // The column width decides the cell's opening tag: a fixed width writes its pixel
                // value, while null or AutoWidth writes the auto-size tag.
                if (this.ColumnSpecs[column].widthProperty != null &&
                    this.ColumnSpecs[column].widthProperty != ColumnWidth.AutoWidth)
                {
                  rowOpen += string.Format(Resources.EcExportHtml_TdFixedPixSize, this.ColumnSpecs[column].widthProperty.fixedPixel, rowSpanString);
                }
                else
                {
                  rowOpen += string.Format(Resources.EcExportHtml_TdAutoSize, rowSpanString);
                }
                
                if (element is StyledCell)
                {
                  // A hidden cell replaces the markup collected for this row so far, including its
                  // own opening tag, with the Empty resource, and writes no content or closing
                  // tag.
                  if (((StyledCell)element).Visibility == Visibility.Hidden)
                  {
                    rowOpen = Resources.EcExportHtml_Empty;
                    continue;
                  }
                  rowOpen += ((StyledCell)element).ToHtml();
                }
                if (element is TextCell)
                {
                  rowOpen += ((TextCell)element).ToHtml();
                }
                if (element is Table)
                {
                  rowOpen += ((Table)element).ToHtml();
                }

                rowOpen += Resources.EcExportHtml_TdEnd;
              }
            }
            // An empty column with a fixed width still gets a sized placeholder, as in the page
            // frame's 80-pixel side columns, which hold no cells.
            if (!writtenColumn && this.ColumnSpecs[column].widthProperty != null &&
                this.ColumnSpecs[column].widthProperty != ColumnWidth.AutoWidth)
            {
              rowOpen += string.Format(Resources.EcExportHtml_RowFixedPixSized, this.ColumnSpecs[column].widthProperty.fixedPixel);
            }


          }
          if (rowOpen.Length != 0)
          {
            // Rows with a fixed minimum under 5 are left out entirely. A row with no minimum or
            // with AutoWidth gets the plain row start; any other fixed value uses the sized row
            // start.
            if ((this.RowSpecs[row].minWidthProperty == null ||
                 this.RowSpecs[row].minWidthProperty == ColumnWidth.AutoWidth ||
                 (!(this.RowSpecs[row].minWidthProperty.fixedPixel < 5.0D))))
            {
              if (this.RowSpecs[row].minWidthProperty != null &&
                  this.RowSpecs[row].minWidthProperty != ColumnWidth.AutoWidth)
              {
                local += string.Format(Resources.EcExportHtml_RowCondMinSize, this.RowSpecs[row].minWidthProperty.fixedPixel);
              }
              else
              {
                local += Resources.EcExportHtml_TrStart;
              }


              local += rowOpen;
              local += Resources.EcExportHtml_TrEnd;
            }
          }
        }
        local += Resources.EcExportHtml_TableEnd;
        
        return local;
      }
    }
    
    /// <summary>
    /// True when any bit of flag is set in Flags.
    /// </summary>
    private bool _HasFlag (EFlags flag)
    {
      return (Flags & flag) != 0;
    }

    /// <summary>
    /// Print a string table.
    /// </summary>
    /// <param name="header1">Label for print loop - for example: input prozess image</param>
    /// <param name="header2">Label for loop repetition - part of input process image</param>
    /// <param name="table">Array of arrays with strings</param>
    public void PrintStringTable(string header1, string header2, List<string[]> table)
    {
      // No title and no master caption, so only header1, or header2 on later pages, is shown above
      // the data.
      _PrintStringTableInternal(header1, header2, table);
    }
    
    /// <summary>
    /// Prints a table as one or more pages; row 0 holds the labels and later rows the values, so it
    /// must contain at least row 0. The method runs twice. With storedTablePages null it measures
    /// rows to decide page breaks, adds nothing to _Elements, and calls itself with the pages it
    /// found. On that second run it rebuilds each page with the same rows and adds it as a Block.
    /// </summary>
    private void _PrintStringTableInternal(string header1, string header2, List<string[]> table, string title = null, string singleHeader = null, List<List<string[]>> storedTablePages = null)
    {
      // Pages completed so far in this run; rows already in any of them are skipped when the next
      // page is built.
      List<List<string[]>> storedTablePagesNow = new List<List<string[]>>();
      int part = 1;
      // Each pass of the loop builds one page.
      while (true)
      {
        // Page frame: 80-pixel side columns around an automatic middle column, and 75-high rows
        // above and below the middle row, capped at 800 wide.
        Table tbl = new Table();
        tbl.maxWidth = 800;
        tbl.ColumnSpecs.Add(new ColumnSpec() { widthProperty = new ColumnWidth(80.0D) });
        tbl.ColumnSpecs.Add(new ColumnSpec());
        tbl.ColumnSpecs.Add(new ColumnSpec() { widthProperty = new ColumnWidth(80.0D) });
        tbl.RowSpecs.Add(new RowSpec() { minWidthProperty = new ColumnWidth(75.0D)});
        tbl.RowSpecs.Add(new RowSpec());
        tbl.RowSpecs.Add(new RowSpec() { minWidthProperty = new ColumnWidth(75.0D)});
        
        // Inner layout placed in the frame's middle cell. Its seven rows alternate content and
        // 10-high gaps, and hold the title at row 0, the master caption at row 2, the page caption
        // at row 4 and the data table at row 6.
        Table titleTd = new Table(); tbl.Cells.Add(titleTd);
        Table.AddColumnSpan(titleTd, 1);
        Table.AddOffset(titleTd, 1);
        titleTd.ColumnSpecs.Add(new ColumnSpec() { widthProperty = new ColumnWidth(10.0D) });
        titleTd.ColumnSpecs.Add(new ColumnSpec());
        titleTd.RowSpecs.Add(new RowSpec() { minWidthProperty = ColumnWidth.AutoWidth });
        titleTd.RowSpecs.Add(new RowSpec() { minWidthProperty = new ColumnWidth(10.0D)});
        titleTd.RowSpecs.Add(new RowSpec() { minWidthProperty = ColumnWidth.AutoWidth });
        titleTd.RowSpecs.Add(new RowSpec() { minWidthProperty = new ColumnWidth(10.0D)});
        titleTd.RowSpecs.Add(new RowSpec() { minWidthProperty = ColumnWidth.AutoWidth });
        titleTd.RowSpecs.Add(new RowSpec() { minWidthProperty = new ColumnWidth(10.0D)});
        titleTd.RowSpecs.Add(new RowSpec() { minWidthProperty = ColumnWidth.AutoWidth });
        
        StyledCell td2 = new StyledCell();
        td2.Content        = (title != null) ? title : Resources.EcExportHtml_Empty;
        td2.Span           = 18;
        td2.Alignment      = TextMode.Quoted;
        StyledCell el2v = td2;
        titleTd.Cells.Add(el2v);
        Table.AddRowSpan(el2v, 2);
        Table.AddOffset(el2v, 0);
        
        StyledCell td3 = new StyledCell();
        // singleHeader fills the master caption's format item, for example 'Main (A1)' from
        // PrintSlaveList.
        td3.Content        = (singleHeader != null)? string.Format(_GetMsgString(EMsgCode.EMsgMaster), singleHeader): Resources.EcExportHtml_Empty;
        td3.Span           = 14;
        td3.Alignment      = TextMode.Quoted;
        StyledCell el3v = td3;
        titleTd.Cells.Add(el3v);
        Table.AddRowSpan(el3v, 2);
        Table.AddOffset(el3v, 2);
        
        // The title appears on the first page only, and only when it is not empty; the master
        // caption also needs a singleHeader.
        if (string.IsNullOrEmpty(title) || part > 1)
        {
          el2v.Visibility = Visibility.Hidden;
        }
        
        if (singleHeader == null || part > 1)
        {
          el3v.Visibility = Visibility.Hidden;
        }
        
        StyledCell td = new StyledCell();
        td.Content      = header1; // Headline
        td.Span         = 12;       // Spaltenbreite über zuzuordnende Spalten -> 12
        td.Alignment    = TextMode.Quoted;
        StyledCell el = td;
        titleTd.Cells.Add(el);
        Table.AddRowSpan(el, 2);
        Table.AddOffset(el, 4);
        
        // Continuation pages use header2 with the page number inserted at its {0} item, so page 2
        // shows part 2.
        if (part > 1)
        {
          el.Content = string.Format(header2, part);
        }

        Table t2 = new Table();
        t2.useMaxWidth = true;
        Table t = t2; // Table for export
        // Column widths come from the labels: the text after the first ';' is parsed as an
        // integer. 'Size;60' gives a 60-pixel column, ';-1' AutoWidth and ';-2' a 1-pixel column.
        // A value of 0, no number, or no ';' leaves the width unset, which renders as automatic.
        foreach (string label in table[0])
        {
          ColumnSpec fw = new ColumnSpec();
          int fwValue = 0;
          int fwValueTmp;
          if ((label.IndexOf(';') != -1) && int.TryParse (label.Substring(label.IndexOf(';') + 1), out fwValueTmp))
          {
            fwValue = fwValueTmp;
          }
          if (fwValue != 0)
          {
            if (fwValue == -1)
            {
              fw.widthProperty = ColumnWidth.AutoWidth;
            }
            else if (fwValue == -2)
            {
              fw.widthProperty = new ColumnWidth(1); // hidden remove
            }
            else
            {
              fw.widthProperty = new ColumnWidth(fwValue);
            }
          }
          t.ColumnSpecs.Add(fw);
        }
        
        List<string[]> printedTable = new List<string[]>();
        
        // Row 0 holds the labels, so values start at index 1.
        for (var rowNo = 1; rowNo < table.Count; rowNo++)
        {
          string[] row = table[rowNo];
          bool isAlreadyUsed = false;
          // Rows already placed on an earlier page are skipped. == compares array references, so
          // two rows with equal text are both printed, and only a repeat of the same array is
          // skipped.
          foreach (List<string[]> storedTable in storedTablePagesNow)
          {
            foreach (string[] line in storedTable)
            {
              if (row == line)
              {
                isAlreadyUsed = true;
                break;
              }
            }
            if (isAlreadyUsed) break;
          }
          if (!isAlreadyUsed)
          {
            // Labels are added once per page at grid row 0, followed by a 2-high spacer row; each
            // label's text is cut at its first ';'.
            if (printedTable.Count == 0)
            {
              t.RowSpecs.Add((new RowSpec()));
              t.RowSpecs.Add((new RowSpec() { minWidthProperty = new ColumnWidth(2)}));
              
              string[] labels = table[0];
              for (var labelNo = 0; labelNo < labels.Length; labelNo++)
              {
                string label = labels[labelNo];
                
                int labelsIndex = labels[labelNo].IndexOf(';');
                if (labelsIndex != -1)
                {
                  label = labels[labelNo].Substring(0, labels[labelNo].IndexOf(';'));
                }
                
                TextCell labelCell = new TextCell();
                labelCell.Content = label;
                labelCell.Alignment = TextMode.Quoted;
                TextCell labelEl = labelCell;
                Table.AddColumnSpan(labelEl, labelNo);
                t.Cells.Add(labelEl);
                Table.AddOffset(labelEl, printedTable.Count * 2);
              }
            }
            
            // Value row k of the page, counting from 0, goes to grid row 2k+2 and is followed by a
            // spacer row; the third value row lands on grid row 6.
            t.RowSpecs.Add((new RowSpec()));
            t.RowSpecs.Add((new RowSpec() { minWidthProperty = new ColumnWidth(2)}));
            
            for (var i=0; i<row.Length; i++)
            {
              TextCell valueCell = new TextCell();
              valueCell.Content = row[i];
              TextCell valueEl = valueCell;
              Table.AddColumnSpan(valueEl, i);
              t.Cells.Add(valueEl);
              Table.AddOffset(valueEl, printedTable.Count * 2 + 2);
            }
            
            // Only the measuring pass checks height. The row that pushes the height past 950 is
            // not recorded on this page, so it becomes the first row of the next page. A page's
            // first row is always kept, however tall.
            if (storedTablePages == null)
            {
              t.Finish();
              t.Measure(new Dimensions(double.PositiveInfinity, double.PositiveInfinity));
              // With a 30-high label row and 30-high value rows, the height after k rows is 30 +
              // 30k. It passes 950 at k = 31, so such a page holds 30 rows.
              if (!_HasFlag (EFlags.ESinglePage) && t.Size.Height > 950.0D && printedTable.Count > 0) // Hardcoded print limit
              {
                break;
              }
            }
            
            // Recorded only after the height check, so on the measuring pass the row that
            // overflows waits for the next page.
            printedTable.Add(row);
            
            // On the rebuild pass a page ends once it holds as many rows as the same page did when
            // measured.
            if (storedTablePages != null && storedTablePages[storedTablePagesNow.Count].Count == printedTable.Count)
            {
              break;
            }
          }
        }
        
        // The data table goes into column 1 at row 6 of the inner layout.
        titleTd.Cells.Add(t);
        Table.AddColumnSpan(t, 1);
        Table.AddOffset(t, 6);
        
        tbl.Finish();
  
        // Show the html print
        
        Block printBuffer = new Block();
        printBuffer.Content = tbl;
        Block printBufferNow = printBuffer;
        
        printBufferNow.Finish();
        
        // Only the rebuild pass adds pages to the output.
        if (storedTablePages != null)
        {
          _Elements.Add(printBufferNow);
        }
        
        // A page with no new rows ends the loop. For a table with only labels this happens on the
        // first page. The measuring pass then records no pages, and the rebuild pass still adds
        // that one page, with its captions, before stopping.
        if (printedTable.Count == 0)
        {
          break;
        }
        storedTablePagesNow.Add(printedTable);

        // The rebuild pass stops after as many pages as the measuring pass found, so no empty
        // trailing page is added.
        if (storedTablePages != null && storedTablePages.Count == storedTablePagesNow.Count)
        {
          break;
        }
        
        // part counts pages; it drives the continuation caption and hides the title and master
        // caption from page 2 on.
        part ++;
      }
      
      // Second run with the page lists. Because its storedTablePages is set, it does not recurse
      // again.
      if (storedTablePages == null)
      {
        _PrintStringTableInternal(header1, header2, table, title, singleHeader, storedTablePagesNow);
      }
    }
    
  }
}
