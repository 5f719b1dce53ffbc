using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Xps.Packaging;
using System.IO;
using SeldaLor;
using EcEniEngine;
using EcViewModel.TreeVM;

namespace EcViewModel
{
    /// <summary>
    /// Collects one UIElement per printed page and saves them all to XPS in one pass; the Print...
    /// methods append pages in call order, so call them in the order the pages should appear.
    /// </summary>
    class EcPrinter
    {
        /// <summary>
        /// A class containing information about a slave that is printed in the slave list
        /// </summary>
        private class PrintSlave
        {
            /// <summary>
            /// Ports starts empty and is only appended to, so a device with no connected ports
            /// prints an empty port cell.
            /// </summary>
            public PrintSlave()
            {
                Ports = new List<string>();
            }

            public string Address { get; set; }
            public string Name { get; set; }
            public string Type { get; set; }
            public List<string> Ports { get; private set; }
        }

        private readonly MainDialogViewModel _mainDialogVm;

        /// <summary>
        /// List containing all UIElements to print
        /// </summary>
        public List<UIElement> Elements { get; private set; }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="mainDialogVm">A ViewModel used to access the text for each printed string in the current language</param>
        public EcPrinter(MainDialogViewModel mainDialogVm)
        {
            _mainDialogVm = mainDialogVm;
            Elements = new List<UIElement>();
        }

        /// <summary>
        /// Loads a string from the string resources
        /// </summary>
        /// <param name="langId">The ID to load in the current language</param>
        /// <returns>The String</returns>
        private string LoadString(int langId)
        {
            // Throws if LangMan has no entry for the ID, so every resource ID used here must exist
            // in each language.
            return _mainDialogVm.LangMan[langId].Text;
        }

        /// <summary>
        /// Prints the prepared UIElements to a xps file
        /// </summary>
        /// <param name="fileName">The name of the file to save to</param>
        public void Print(string fileName)
        {
            // Each element goes into its own FixedDocument in the sequence, so every page is its
            // own document reference. Print can run before any page is prepared and then writes an
            // empty sequence.
            using (var xps = new XpsDocument(fileName, FileAccess.Write))
            {
                var seq = new FixedDocumentSequence();
                foreach (UIElement element in Elements)
                {
                    var dr = new DocumentReference();
                    var doc = new FixedDocument();
                    var content = new PageContent();
                    var page = new FixedPage();
                    // The element is parented to this FixedPage here, so Print must not be called
                    // twice with the same Elements; a UIElement can have only one parent.
                    page.Children.Add(element);
                    content.BeginInit();
                    ((System.Windows.Markup.IAddChild)content).AddChild(page);
                    content.EndInit();
                    ((System.Windows.Markup.IAddChild)doc).AddChild(content);
                    dr.BeginInit();
                    dr.SetDocument(doc);
                    dr.EndInit();
                    ((System.Windows.Markup.IAddChild)seq).AddChild(dr);
                }
                XpsDocument.CreateXpsDocumentWriter(xps).Write(seq);
            }
        }

        /// <summary>
        /// Prints the project information (Page1)
        /// </summary>
        public void PrintHeaderInfo(string title, string projectFile, string programVersion, string[][] addHeaderInfo)
        {
            string saveString = LoadString(5726);
            if (projectFile != null)
            {
                // Only the file name after the last backslash is printed; a path with no backslash
                // is printed as it stands.
                var index = projectFile.LastIndexOf('\\');
                saveString = (index != -1) ? projectFile.Substring(index + 1) : projectFile;
            }
            // The first row is the table header; the ";320" and ";310" suffixes are column widths
            // that PrintStringTable strips from the text.
            List<string[]> headerInfo = new List<string[]>
                {
                    new[] {LoadString(5721) + ";320", LoadString(5722) + ";310"},
                    new[] {LoadString(5723), saveString},
                    new[] {LoadString(5724), programVersion},
                    new[] {LoadString(5725), DateTime.Now.ToString("yyyy-MM-dd HH:mm")}
                };

            // Extra rows are appended after the fixed rows and must have as many cells as the
            // header, or PrintStringTable indexes past its columns.
            if (addHeaderInfo != null)
                foreach (var entry in addHeaderInfo)
                    headerInfo.Add(entry);

            PrintStringTable(LoadString(5720), LoadString(5720), headerInfo, title, null, null);
        }

        /// <summary>
        /// A small helper method used to truncate too long strings
        /// </summary>
        /// <param name="name">The string</param>
        /// <param name="length">The maximum string length</param>
        private string TruncateName(string name, int length)
        {
            // A truncated result is length + 3 characters long, e.g. 60 becomes 63 with "...".
            if (name.Length <= length) return name;
            return name.Substring(0, length) + "...";
        }

        private static string GetPortNameAsString(EcEniSlave.SlavePort.PortName name)
        {
            if (name == Utility.SlavePortName.PortA) return "PORT 0";
            if (name == Utility.SlavePortName.PortB) return "PORT 1";
            if (name == Utility.SlavePortName.PortC) return "PORT 2";
            if (name == Utility.SlavePortName.PortD) return "PORT 3";
            if (name == Utility.SlavePortName.PortE) return "PORT MDP";

            // Any port name not in the list prints as "PORT UNKNOWN" rather than failing.
            return "PORT UNKNOWN";
        }

        /// <summary>
        /// Builds up a list of slaves for printing from a device
        /// </summary>
        /// <param name="device">The device to print its slaves</param>
        /// <param name="printSlaves">The list of slaves for printing to build up</param>
        private void BuildSlaveListForPrinting(DeviceViewModel device, List<PrintSlave> printSlaves)
        {
            foreach (var slave in device.Device.ProcessImage.GetSlavesInBusOrder())
            {
                var printSlave = new PrintSlave();

                printSlaves.Add(printSlave);

                printSlave.Address = slave.Address.ToString();
                printSlave.Name = TruncateName(slave.Name, 60);
                printSlave.Type = slave.Type;

                var ports = new List<string>();
                foreach (var port in slave.Ports)
                {
                    // Ports with nothing connected are skipped, so only linked ports are printed.
                    var connectedSlave = slave.GetConnectedSlave(port.Name);
                    if (connectedSlave == null) continue;
                    ports.Add(GetPortNameAsString(EcSlave.SlavePort.ToEniPort(port.Name)) + ": " + connectedSlave.Name);
                }

                // Reorders the collected ports to 0..3 regardless of enumeration order. The MDP
                // port is not in this list, so a link through PortE found here is dropped at this
                // point.
                var sortedPorts = new List<EcEniSlave.SlavePort.PortName>
                    {
                       Utility.SlavePortName.PortA,
                       Utility.SlavePortName.PortB,
                       Utility.SlavePortName.PortC,
                       Utility.SlavePortName.PortD,
                    };

                foreach (var sortedPort in sortedPorts)
                {
                    // Matches by prefix, e.g. "PORT 1: x" for PORT 1; only the first match per
                    // port is kept.
                    var port = ports.FirstOrDefault(p => p.StartsWith(GetPortNameAsString(sortedPort)));
                    if (port != null)
                        printSlave.Ports.Add(TruncateName(port, 28));
                }

                // MDP Slaves
                if (slave.IsSupportedByEniSlave(EcEniSlave.EFeature.EMdp))
                {  
                    EcGatewayMdp eniGatewayMdp = slave.Gateways.GetByType(EcEniGateway.EGatewayType.MDP) as EcGatewayMdp;
                    if (eniGatewayMdp != null)
                    {
                        // This Add comes after the sort loop has finished, so it has no effect on
                        // the ports already printed.
                        sortedPorts.Add(Utility.SlavePortName.PortE);
                        // Modules are chained: each module's PORT 0 names the previous entry and
                        // that entry gets a PORT MDP link to the module, starting at the device
                        // itself.
                        PrintSlave lastSlave = printSlave;
                        foreach (EcGatewayMdp.Slot mdpSlot in eniGatewayMdp.Slots)
                        {
                            if (mdpSlot.ModuleEntry != null)
                            {
                                PrintSlave printMdpSlave = new PrintSlave();
                                printSlaves.Add(printMdpSlave);
                                // Module addresses print as "M" plus the slot number padded to
                                // three digits, e.g. slot 7 gives "M007".
                                printMdpSlave.Address = string.Format("M{0:000}", mdpSlot.Nr);
                                printMdpSlave.Name = TruncateName(mdpSlot.ModuleEntry.Description, 60);
                                printMdpSlave.Type = "MDP Module " + mdpSlot.Name;

                                printMdpSlave.Ports.Add(GetPortNameAsString(Utility.SlavePortName.PortA) + ": " + lastSlave.Name);
                                // The appended name is already truncated to 60, and the port
                                // string is not truncated again, unlike the ports sorted above.
                                lastSlave.Ports.Add(GetPortNameAsString(Utility.SlavePortName.PortE) + ": " + printMdpSlave.Name);

                                lastSlave = printMdpSlave;
                            }
                        }
                    }
                }

            }
        }

        /// <summary>
        /// Prints the slave list (Page2)
        /// </summary>
        /// <param name="device">The device containing the slaves</param>
        /// <param name="masterAddress">The master address (default master name (if no mgt method is used) or management method address)</param>
        public void PrintSlaveList(DeviceViewModel device, string masterAddress)
        {

            var printSlaves = new List<PrintSlave>();
            BuildSlaveListForPrinting(device, printSlaves);

            var slaveTable = new List<string[]>();
            for (int p = 0; p < printSlaves.Count; p++)
            {
                // The header row is only added when at least one device exists; with no devices
                // the table stays empty and no page is added.
                if (p == 0)
                {
                    slaveTable.Add(new[]{LoadString(5710) + ";75",
                                    LoadString(5711) + ";200",
                                    LoadString(5712) + ";125",
                                    LoadString(5713) + ";200"});
                }
                PrintSlave slave = printSlaves.ElementAt(p);
                // One table cell lists all ports, separated by newlines.
                string portString = "";
                foreach (var port in slave.Ports)
                {
                    if (portString.Length > 0)
                        portString += "\n";

                    portString += port;
                }
                slaveTable.Add(new[] { slave.Address, slave.Name, slave.Type, portString });
            }

            if (slaveTable.Count == 0)
                return;

            string titleSlaves = String.Format("{0} ({1})", device.Device.Name, masterAddress);
            PrintStringTable(LoadString(5703), LoadString(5704), slaveTable, null, titleSlaves, null);
        }

        public void PrintProcessImage(DeviceViewModel device, bool inputImage)
        {
            var variables = device.Device.ProcessImage.GetDevice().GetProcessVariables();
            var slaveTable = new List<string[]>();
            foreach (var variable in variables)
            {
                if (variable.IsAlignmentEntry == false &&
                    inputImage == variable.IsInput)
                {
                    string printString = "";
                    printString += variable.FullName + ";";
                    // Offset is in bits and prints as byte.bit, e.g. offset 19 gives "2.3".
                    printString += string.Format("{0}.{1:0};", variable.Offset / 8, variable.Offset % 8);
                    printString += variable.DataType + ";";
                    printString += variable.Size + ";";

                    // Cells are built as a ';'-joined string and split again, so a ';' inside
                    // FullName or DataType shifts the columns.
                    slaveTable.Add(printString.TrimEnd(';').Split(';'));
                }
            }
            // No page is added when the image has no variables of the requested direction.
            if (slaveTable.Count == 0)
                return;

            slaveTable.Insert(0, new[]{LoadString(5734) + ";415",
                    LoadString(5735) + ";60",
                    LoadString(5736) + ";75",
                    LoadString(5737) + ";50"});

            int id = inputImage ? 5730 : 5732;
            // Resource ID for the first-page header is 5730 (inputs) or 5732 (outputs); the
            // continuation header is the next ID.
            PrintStringTable(LoadString(id), LoadString(id + 1), slaveTable, null, null, null);
        }

        /// <summary>
        /// Prints a string table
        /// </summary>
        /// <param name="header1">The First header-string</param>
        /// <param name="header2">The second header-string (if the table contains more than one page)</param>
        /// <param name="table">The table as string array list</param>
        public void PrintStringTable(string header1, string header2, List<string[]> table)
        {
            PrintStringTable(header1, header2, table, null, null, null);
        }

        /// <summary>
        /// Prints a string table
        /// </summary>
        /// <param name="header1">The First header-string</param>
        /// <param name="header2">The second header-string (if the table contains more than one page)</param>
        /// <param name="table">The table as string array list</param>
        /// <param name="titleText">The title string of the table (will only be shown on the first page of the table)</param>
        /// <param name="masterName">The master name string of the table (will only be shown on the first page of the table) </param>
        /// <param name="pages">(NULL on the first call of this method) A list of already prepared pages and their corresponding rows, before all pages and rows are printed</param>
        private void PrintStringTable(string header1, string header2, List<string[]> table, string titleText, string masterName, List<List<string[]>> pages)
        {
            var pagesRows = new List<List<string[]>>();
            int z = 1;

            while (true)
            {
                //Outer grid
                Grid outer = new Grid
                {
                    Width = 800
                };
                outer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
                outer.ColumnDefinitions.Add(new ColumnDefinition());
                outer.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(80) });
                outer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(75) });
                outer.RowDefinitions.Add(new RowDefinition());
                outer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(75) });

                //Inner grid
                Grid inner = new Grid();
                outer.Children.Add(inner);
                Grid.SetColumn(inner, 1);
                Grid.SetRow(inner, 1);
                inner.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(10) });
                inner.ColumnDefinitions.Add(new ColumnDefinition());
                inner.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                inner.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
                inner.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                inner.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
                inner.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
                inner.RowDefinitions.Add(new RowDefinition { Height = new GridLength(10) });
                inner.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

                //Title
                TextBlock title = new TextBlock
                {
                    Text = (titleText == null ? "" : titleText),
                    FontSize = 18,
                    FontWeight = FontWeights.Bold
                };
                inner.Children.Add(title);
                Grid.SetColumnSpan(title, 2);
                Grid.SetRow(title, 0);

                //Master name
                TextBlock master = new TextBlock
                {
                    Text = (masterName != null ? string.Format(LoadString(5702), masterName) : ""),
                    FontSize = 14,
                    FontWeight = FontWeights.Bold
                };
                inner.Children.Add(master);
                Grid.SetColumnSpan(master, 2);
                Grid.SetRow(master, 2);

                // Title and master name are shown only on the first page, z counting pages from 1.
                if (string.IsNullOrEmpty(titleText) || z > 1)
                {
                    title.Visibility = Visibility.Collapsed;
                }

                if (masterName == null || z > 1)
                {
                    master.Visibility = Visibility.Collapsed;
                }

                //Header-string 1 ("slave" + page when the table starts on another page)
                TextBlock header = new TextBlock
                {
                    Text = header1,
                    FontSize = 12,
                    FontWeight = FontWeights.Bold
                };
                inner.Children.Add(header);
                Grid.SetColumnSpan(header, 2);
                Grid.SetRow(header, 4);

                //Header-string 2 (Title + page)
                if (z > 1)
                    header.Text = String.Format(header2, z);

                //Table
                var tableGrid = new Grid();

                //Add columns to the table and calc the column width
                foreach (string title1 in table.ElementAt(0))
                {
                    var column = new ColumnDefinition();
                    int width = 0;
                    int cWidth;
                    // A header cell "text;width" sets the column width: -1 is Auto, -2 is 1 pixel,
                    // other numbers are pixels; no suffix or 0 leaves the default star width.
                    if (title1.IndexOf(';') != -1 && int.TryParse(title1.Substring(title1.IndexOf(';') + 1), out cWidth))
                        width = cWidth;

                    if (width != 0)
                    {
                        if (width == -1)
                            column.Width = GridLength.Auto;
                        else if (width == -2)
                            column.Width = new GridLength(1);
                        else
                            column.Width = new GridLength(width);
                    }
                    tableGrid.ColumnDefinitions.Add(column);
                }

                //Add rows to the table and enter printed values
                List<string[]> pageRows = new List<string[]>();
                // Row 0 is the column header, repeated on each page before the first data row.
                for (int p = 1; p < table.Count; p++)
                {
                    var row = table.ElementAt(p);
                    bool alreadyPrinted = false;

                    //Check if row is already printed                
                    foreach (var rows in pagesRows)
                    {
                        foreach (var r in rows)
                        {
                            // Compares array references, so the same array added twice is treated
                            // as printed once; equal contents in distinct arrays are not.
                            if (row == r)
                            {
                                alreadyPrinted = true;
                                break;
                            }
                        }
                        if (alreadyPrinted)
                            break;
                    }

                    if (!alreadyPrinted)
                    {
                        if (pageRows.Count == 0)
                        {
                            tableGrid.RowDefinitions.Add(new RowDefinition());
                            tableGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2) });
                            var headers = table.First();
                            for (int i = 0; i < headers.Length; i++)
                            {
                                string title1 = headers[i];
                                if (headers[i].IndexOf(';') != -1)
                                    title1 = headers[i].Substring(0, headers[i].IndexOf(';'));
                                TextBox headerText = new TextBox
                                {
                                    Text = title1,
                                    FontWeight = FontWeights.Bold
                                };
                                Grid.SetColumn(headerText, i);
                                tableGrid.Children.Add(headerText);
                                Grid.SetRow(headerText, pageRows.Count * 2);
                            }
                        }

                        tableGrid.RowDefinitions.Add(new RowDefinition());
                        tableGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(2) });
                        for (int i = 0; i < row.Length; i++)
                        {
                            TextBox rowText = new TextBox
                            {
                                Text = row[i],
                                TextWrapping = TextWrapping.Wrap
                            };
                            Grid.SetColumn(rowText, i);
                            tableGrid.Children.Add(rowText);
                            Grid.SetRow(rowText, pageRows.Count * 2 + 2);
                        }

                        //Only Measure if its the first time
                        if (pages == null)
                        {
                            tableGrid.InvalidateVisual();
                            tableGrid.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                            // In the measuring pass a row that makes the table taller than 950
                            // ends the page and is left for the next one. A single row taller than
                            // that on an empty page gives a page with no rows, which ends the loop
                            // and drops the rest of the rows.
                            if (tableGrid.DesiredSize.Height > 950)
                            {
                                break;
                            }
                        }

                        pageRows.Add(row);

                        //Break if enough rows are already printed on the current page
                        if (pages != null && pages[pagesRows.Count].Count == pageRows.Count)
                        {
                            break;
                        }
                    }
                }

                inner.Children.Add(tableGrid);
                Grid.SetColumn(tableGrid, 1);
                Grid.SetRow(tableGrid, 6);

                //Make a UIElement from the grid and add it to the "Print-System"
                outer.InvalidateVisual();
                var element = new UserControl
                {
                    Content = outer
                };
                element.UpdateLayout();

                if (pages != null)
                    Elements.Add(element);

                // An empty page ends the loop and is never stored; in the printing pass its
                // element is still added.
                if (pageRows.Count == 0)
                    break;

                pagesRows.Add(pageRows);

                //Break if all required pages are loaded
                if (pages != null && pages.Count == pagesRows.Count)
                    break;

                z++;
            }

            //Start the printing
            if (pages == null)
                PrintStringTable(header1, header2, table, titleText, masterName, pagesRows);
        }

    }
}
