namespace SeldaLor.Properties
{
    /// <summary>
    /// Resource texts of the exports. Texts return their own name (as the hidden string tables do); HTML
    /// fragments, separators and formats are the plain markup their callers put together.
    /// </summary>
    public static class Resources
    {
        public static string BackEndNone => nameof(BackEndNone);
        public static string EMsgInfoPrintDate => nameof(EMsgInfoPrintDate);
        public static string EMsgInfoProgramVersion => nameof(EMsgInfoProgramVersion);
        public static string EMsgInfoProjectName => nameof(EMsgInfoProjectName);
        public static string EMsgInfoProjectNameUnknown => nameof(EMsgInfoProjectNameUnknown);
        public static string EMsgInputProcessImage => nameof(EMsgInputProcessImage);
        public static string EMsgInputProcessImagePart => nameof(EMsgInputProcessImagePart);
        public static string EMsgMaster => nameof(EMsgMaster);
        public static string EMsgNoString => nameof(EMsgNoString);
        public static string EMsgOutputProcessImage => nameof(EMsgOutputProcessImage);
        public static string EMsgOutputProcessImagePart => nameof(EMsgOutputProcessImagePart);
        public static string EMsgProcessImageDatatype => nameof(EMsgProcessImageDatatype);
        public static string EMsgProcessImageName => nameof(EMsgProcessImageName);
        public static string EMsgProcessImageOffset => nameof(EMsgProcessImageOffset);
        public static string EMsgProcessImageSize => nameof(EMsgProcessImageSize);
        public static string EMsgProjectInfo => nameof(EMsgProjectInfo);
        public static string EMsgProjectInfoName => nameof(EMsgProjectInfoName);
        public static string EMsgProjectInfoValue => nameof(EMsgProjectInfoValue);
        public static string EMsgSlaves => nameof(EMsgSlaves);
        public static string EMsgSlavesPart => nameof(EMsgSlavesPart);
        public static string EMsgTitleDiagStatistic => nameof(EMsgTitleDiagStatistic);
        public static string EMsgTitleTopology => nameof(EMsgTitleTopology);
        public static string EMsgTopology => nameof(EMsgTopology);
        public static string EMsgTopologyAddress => nameof(EMsgTopologyAddress);
        public static string EMsgTopologyName => nameof(EMsgTopologyName);
        public static string EMsgTopologyPart => nameof(EMsgTopologyPart);
        public static string EMsgTopologyPorts => nameof(EMsgTopologyPorts);
        public static string EMsgTopologyType => nameof(EMsgTopologyType);
        /// <summary>
        /// Returns a semicolon rather than its own name, unlike the text entries around it.
        /// </summary>
        public static string EcDeviceDiagStatistic_Colspan => ";";
        public static string EcDeviceDiagStatistic_DiagImageDataHeader => nameof(EcDeviceDiagStatistic_DiagImageDataHeader);
        public static string EcDeviceDiagStatistic_DiagIssues => nameof(EcDeviceDiagStatistic_DiagIssues);
        public static string EcExportHtmlBreak => "<br>";
        /// <summary>
        /// Begin and end markers are the same double quote, so they cannot be told apart in the
        /// output.
        /// </summary>
        public static string EcExportHtml_BreakSequence => "\"";
        public static string EcExportHtml_BreakSequenceEnd => "\"";
        public static string EcExportHtml_ColSpan => nameof(EcExportHtml_ColSpan);
        public static string EcExportHtml_ContentSpan => nameof(EcExportHtml_ContentSpan);
        /// <summary>
        /// In a .NET custom format ':' is the culture's time separator and '-' is literal. Format
        /// with the invariant culture to always get, for example, 14:05:09.
        /// </summary>
        public static string EcExportHtml_DateFormat => "yyyy-MM-dd HH:mm:ss";
        /// <summary>
        /// Empty rather than the member name, so the caller adds nothing where this text is used.
        /// </summary>
        public static string EcExportHtml_DefaultText => "";
        public static string EcExportHtml_DeviceEmpty => nameof(EcExportHtml_DeviceEmpty);
        public static string EcExportHtml_DeviceListEmpty => nameof(EcExportHtml_DeviceListEmpty);
        public static string EcExportHtml_Ellipsis => "...";
        public static string EcExportHtml_Empty => "";
        public static string EcExportHtml_Filename => nameof(EcExportHtml_Filename);
        public static string EcExportHtml_ImageSection1 => nameof(EcExportHtml_ImageSection1);
        public static string EcExportHtml_ImageSection10 => nameof(EcExportHtml_ImageSection10);
        public static string EcExportHtml_ImageSection11 => nameof(EcExportHtml_ImageSection11);
        public static string EcExportHtml_ImageSection12 => nameof(EcExportHtml_ImageSection12);
        public static string EcExportHtml_ImageSection2 => nameof(EcExportHtml_ImageSection2);
        public static string EcExportHtml_ImageSection3 => nameof(EcExportHtml_ImageSection3);
        public static string EcExportHtml_ImageSection4 => nameof(EcExportHtml_ImageSection4);
        public static string EcExportHtml_ImageSection5 => nameof(EcExportHtml_ImageSection5);
        public static string EcExportHtml_ImageSection6 => nameof(EcExportHtml_ImageSection6);
        public static string EcExportHtml_ImageSection7 => nameof(EcExportHtml_ImageSection7);
        public static string EcExportHtml_ImageSection8 => nameof(EcExportHtml_ImageSection8);
        public static string EcExportHtml_ImageSection9 => nameof(EcExportHtml_ImageSection9);
        public static string EcExportHtml_MdpModuleType => "";
        /// <summary>
        /// {0} is the slot number, written as given.
        /// </summary>
        public static string EcExportHtml_MdpSlotNumber => "{0}";
        /// <summary>
        /// Two arguments joined by a dot and closed by a semicolon, e.g. 3 and 5 give "3.5;".
        /// </summary>
        public static string EcExportHtml_OffsetFormat => "{0}.{1};";
        public static string EcExportHtml_ReferenceEmpty => nameof(EcExportHtml_ReferenceEmpty);
        public static string EcExportHtml_ReportEmpty => nameof(EcExportHtml_ReportEmpty);
        /// <summary>
        /// An attribute fragment with a leading space that goes inside a tag, e.g. 80 gives
        /// style="min-width:80px". It can fill the {1} of TdFixedPixSize or the {0} of TdAutoSize.
        /// </summary>
        public static string EcExportHtml_RowCondMinSize => " style=\"min-width:{0}px\"";
        public static string EcExportHtml_RowFixedPixSized => "<col width=\"{0}\">";
        public static string EcExportHtml_RowSpan => nameof(EcExportHtml_RowSpan);
        public static string EcExportHtml_Separator => ":";
        public static string EcExportHtml_SeparatorName => ":";
        public static string EcExportHtml_SeparatorOffset => ":";
        public static string EcExportHtml_SeparatorSize => ":";
        public static string EcExportHtml_StringBegin => "";
        public static string EcExportHtml_TableEnd => "</table>";
        /// <summary>
        /// Fills the {0} of TableStart or TableUseMaxWidth, e.g. 600 with TableStart gives
        /// &lt;table width="600"&gt;. Pass "" for no attribute.
        /// </summary>
        public static string EcExportHtml_TableMaxWidth => " width=\"{0}\"";
        public static string EcExportHtml_TableStart => "<table{0}>";
        public static string EcExportHtml_TableTag => "";
        /// <summary>
        /// The width is fixed at 100%, so {0} must not add another width attribute.
        /// </summary>
        public static string EcExportHtml_TableUseMaxWidth => "<table width=\"100%\"{0}>";
        public static string EcExportHtml_TdAutoSize => "<td{0}>";
        public static string EcExportHtml_TdEnd => "</td>";
        /// <summary>
        /// {0} is the width and {1} an optional attribute fragment such as TdRowSpanCount or
        /// RowCondMinSize; pass "" when none is wanted.
        /// </summary>
        public static string EcExportHtml_TdFixedPixSize => "<td width=\"{0}\"{1}>";
        public static string EcExportHtml_TdRowSpanCount => " rowspan=\"{0}\"";
        public static string EcExportHtml_TrEnd => "</tr>";
        public static string EcExportHtml_TrStart => "<tr>";
        /// <summary>
        /// The text "0", not the member name.
        /// </summary>
        public static string InternalS0 => "0";
        public static string InternalSzf => "";
        public static string NoName => nameof(NoName);
        /// <summary>
        /// Two placeholders, so callers must pass two arguments.
        /// </summary>
        public static string XChangingCreatingExiFileSlaveDataErrorX => nameof(XChangingCreatingExiFileSlaveDataErrorX) + " {0} {1}";
    }
}
