using System.Collections.Generic;
using SeldaLor;

namespace EcViewModel.DialogsVM
{
    /// <summary>
    /// Edits the settings of a DAQ recorder: name, file, format, sample rate (in cycles of
    /// CycleTime) and what is stored with each sample.
    /// </summary>
    public class DaqRecorderEditDialogViewModel : DialogViewModelBase
    {
        public DaqRecorderEditDialogViewModel()
        {
            Formats = new List<RecorderFormat>
            {
                new RecorderFormat { Format = EcDeviceCfgDaq.ERecorderFormat.EMdf, Name = "MDF" },
                new RecorderFormat { Format = EcDeviceCfgDaq.ERecorderFormat.ECsv, Name = "CSV" }
            };
        }

        /// <summary>
        /// A file format the recorder can write.
        /// </summary>
        public class RecorderFormat
        {
            public EcDeviceCfgDaq.ERecorderFormat Format { get; set; }
            public string Name { get; set; }
        }

        public string Name { get; set; }

        public string File { get; set; }

        public List<RecorderFormat> Formats { get; private set; }

        public RecorderFormat SelectedFormat { get; set; }

        public uint SampleRate { get; set; }

        /// <summary>
        /// The bus cycle time in microseconds, shown next to the sample rate.
        /// </summary>
        public uint CycleTime { get; set; }

        public bool RealTimeStamp { get; set; }

        public bool CycleCounter { get; set; }

        public bool AutoStart { get; set; }

        public override bool CanOk
        {
            get { return !string.IsNullOrEmpty(Name) && !string.IsNullOrEmpty(File) && SelectedFormat != null; }
        }
    }
}
