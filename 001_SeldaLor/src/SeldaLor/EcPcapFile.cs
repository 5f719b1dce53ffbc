/*
 * Holds the options for naming capture files and turns them into a path. The nested Settings class
 * stores the folder, base name, extension, separator, date and time flags, and packet, size and
 * file counts. GenerateFileName builds a name from these options and a timestamp. The outer
 * EcPcapFile class only contains Settings.
 */
namespace SeldaLor
{
    using System;
    using System.IO;

    public class EcPcapFile
    {
        public EcPcapFile()
        {
        }

        public class Settings
        {
            private string folder;
            private string baseFileName;
            private string fileExtension;
            private string separator;
            private bool addDateToFileName;
            private bool addTimeToFileName;
            private bool createNewFiles;
            private bool usePackets;
            private bool useMegabytes;
            private uint numOfPackets;
            private uint numOfMegabytes;
            private uint numOfFiles;

            public string Folder
            {
                get => this.folder;
                set => this.folder = value;
            }

            public string BaseFileName
            {
                get => this.baseFileName;
                set => this.baseFileName = value;
            }

            public string FileExtension
            {
                get => this.fileExtension;
                set => this.fileExtension = value;
            }

            public string Separator
            {
                get => this.separator;
                set => this.separator = value;
            }

            public bool AddDateToFileName
            {
                get => this.addDateToFileName;
                set => this.addDateToFileName = value;
            }

            public bool AddTimeToFileName
            {
                get => this.addTimeToFileName;
                set => this.addTimeToFileName = value;
            }

            public bool CreateNewFiles
            {
                get => this.createNewFiles;
                set => this.createNewFiles = value;
            }

            public bool UsePackets
            {
                get => this.usePackets;
                set => this.usePackets = value;
            }

            public bool UseMegabytes
            {
                get => this.useMegabytes;
                set => this.useMegabytes = value;
            }

            public uint NumOfPackets
            {
                get => this.numOfPackets;
                set => this.numOfPackets = value;
            }

            public uint NumOfMegabytes
            {
                get => this.numOfMegabytes;
                set => this.numOfMegabytes = value;
            }

            public uint NumOfFiles
            {
                get => this.numOfFiles;
                set => this.numOfFiles = value;
            }

            /// <summary>
            /// The defaults include both date and time, turn new-file creation off and choose the
            /// packet count over megabytes. They set 0x186a0 (100000) packets, 1 megabyte and 0
            /// files. The four strings come from resource entries.
            /// </summary>
            public Settings()
            {
                this.Folder = AppStrings.ResourceStrings.N();
                this.BaseFileName = AppStrings.ResourceStrings.Yx();
                this.FileExtension = AppStrings.ResourceStrings.YY();
                this.Separator = AppStrings.ResourceStrings.ts();
                this.AddDateToFileName = true;
                this.AddTimeToFileName = true;
                this.CreateNewFiles = false;
                this.UsePackets = true;
                this.UseMegabytes = false;
                this.NumOfPackets = 0x186a0;
                this.NumOfMegabytes = 1;
                this.NumOfFiles = 0;
            }

            /// <summary>
            /// MemberwiseClone copies every field. Because all fields are strings, bools and uints,
            /// changing the clone's properties leaves the original unchanged.
            /// </summary>
            public EcPcapFile.Settings Clone()
            {
                return (EcPcapFile.Settings) this.MemberwiseClone();
            }

            /// <summary>
            /// Uses the current local time. The overload below takes the time explicitly, so a
            /// caller can reuse one timestamp for several names.
            /// </summary>
            public string GenerateFileName() => 
                this.GenerateFileName(DateTime.Now);

            /// <summary>
            /// Appends each selected part in a fixed order, date, time and then base name, with
            /// Separator in front of each part. It then adds Mv() and the extension, and cuts
            /// Separator.Length characters from the front of the result. A base name of length 0 is
            /// skipped. A result shorter than Separator.Length makes Substring throw
            /// ArgumentOutOfRangeException.
            /// </summary>
            public string GenerateFileName(DateTime now)
            {
                string path = AppStrings.ResourceStrings.N();
                if (this.AddDateToFileName)
                {
                    path = path + this.Separator + now.ToString(AppStrings.ResourceStrings.Wg());
                }
                if (this.AddTimeToFileName)
                {
                    path = path + this.Separator + now.ToString(AppStrings.ResourceStrings.WH());
                }
                if (this.BaseFileName.Length > 0)
                {
                    path = path + this.Separator + this.BaseFileName;
                }
                path = path + AppStrings.ResourceStrings.Mv() + this.FileExtension;
                path = path.Substring(this.Separator.Length);
                // An empty Folder leaves the name relative. Otherwise Path.Combine joins the name
                // to the folder, and a rooted name would replace the folder entirely.
                return ((this.Folder.Length <= 0) ? path : Path.Combine(this.Folder, path));
            }
        }
    }
}
