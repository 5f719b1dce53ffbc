/*
 * Writes an XML configuration file for a motion demo from an EcDevice. Generate checks its
 * arguments and creates a private instance, WriteConfigFile opens the writer and emits the
 * document, and CreateDriveXml fills one drive element for each active axis. The document has one
 * root with two children: the first holds device-wide values from device.MotionData.Settings and
 * device.SettingsData, and the second holds three fixed entries followed by the drive elements.
 * Element names, comments and format strings all come from AppStrings.ResourceStrings. Failures
 * surface only as a false return, after any exception has been logged.
 */
namespace SeldaLor
{
    using EcEniEngine;
    using EcResources.Logger;
    using System;
    using System.Xml;

    public class EcMotionDemoConfigFile
    {
        /// <summary>
        /// The constructor is private, so Generate is the only way an instance is created and
        /// WriteConfigFile is reached.
        /// </summary>
        private EcMotionDemoConfigFile()
        {
        }

        /// <summary>
        /// Writes ten sibling elements for one axis of a slave into an element the caller has
        /// already opened and will close. Each element gets a comment first and then its text
        /// value. The slave address is the same for both axes. Every other value comes from the
        /// ...1 settings when axis1 is true and from the ...2 settings otherwise, so a slave with
        /// two active axes yields two elements that differ only in those values.
        /// </summary>
        public void CreateDriveXml(EcSlave slave, XmlWriter xmlWriter, bool axis1)
        {
            xmlWriter.WriteStartElement(AppStrings.ResourceStrings.EU());
            xmlWriter.WriteComment(AppStrings.ResourceStrings.Eu());
            xmlWriter.WriteString(slave.Address.ToString());
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement(AppStrings.ResourceStrings.EV());
            xmlWriter.WriteComment(AppStrings.ResourceStrings.Ev());
            xmlWriter.WriteString(axis1 ? slave.MotionData.Settings.OpMode1.ToString() : slave.MotionData.Settings.OpMode2.ToString());
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement(AppStrings.ResourceStrings.EW());
            xmlWriter.WriteComment(AppStrings.ResourceStrings.Ew());
            xmlWriter.WriteString(axis1 ? slave.MotionData.Settings.Increments1.ToString() : slave.MotionData.Settings.Increments2.ToString());
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement(AppStrings.ResourceStrings.EX());
            xmlWriter.WriteComment(AppStrings.ResourceStrings.N());
            xmlWriter.WriteString(axis1 ? slave.MotionData.Settings.IncrementFactor1.ToString() : slave.MotionData.Settings.IncrementFactor2.ToString());
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement(AppStrings.ResourceStrings.Ex());
            xmlWriter.WriteComment(AppStrings.ResourceStrings.EY());
            // The last six values all use the same Ey format string, filled with an object index
            // and its sub-index, for example Statusword1 with Statusword1SubIndex for the first
            // axis.
            xmlWriter.WriteString(axis1 ? string.Format(AppStrings.ResourceStrings.Ey(), slave.MotionData.Settings.Statusword1, slave.MotionData.Settings.Statusword1SubIndex) : string.Format(AppStrings.ResourceStrings.Ey(), slave.MotionData.Settings.Statusword2, slave.MotionData.Settings.Statusword2SubIndex));
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement(AppStrings.ResourceStrings.EZ());
            xmlWriter.WriteComment(AppStrings.ResourceStrings.Ez());
            xmlWriter.WriteString(axis1 ? string.Format(AppStrings.ResourceStrings.Ey(), slave.MotionData.Settings.Controlword1, slave.MotionData.Settings.Controlword1SubIndex) : string.Format(AppStrings.ResourceStrings.Ey(), slave.MotionData.Settings.Controlword2, slave.MotionData.Settings.Controlword2SubIndex));
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement(AppStrings.ResourceStrings.eA());
            xmlWriter.WriteComment(AppStrings.ResourceStrings.ea());
            xmlWriter.WriteString(axis1 ? string.Format(AppStrings.ResourceStrings.Ey(), slave.MotionData.Settings.ActualPos1, slave.MotionData.Settings.ActualPos1SubIndex) : string.Format(AppStrings.ResourceStrings.Ey(), slave.MotionData.Settings.ActualPos2, slave.MotionData.Settings.ActualPos2SubIndex));
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement(AppStrings.ResourceStrings.eB());
            xmlWriter.WriteComment(AppStrings.ResourceStrings.eb());
            xmlWriter.WriteString(axis1 ? string.Format(AppStrings.ResourceStrings.Ey(), slave.MotionData.Settings.TargetPos1, slave.MotionData.Settings.TargetPos1SubIndex) : string.Format(AppStrings.ResourceStrings.Ey(), slave.MotionData.Settings.TargetPos2, slave.MotionData.Settings.TargetPos2SubIndex));
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement(AppStrings.ResourceStrings.eC());
            xmlWriter.WriteComment(AppStrings.ResourceStrings.ec());
            xmlWriter.WriteString(axis1 ? string.Format(AppStrings.ResourceStrings.Ey(), slave.MotionData.Settings.TargetVel1, slave.MotionData.Settings.TargetVel1SubIndex) : string.Format(AppStrings.ResourceStrings.Ey(), slave.MotionData.Settings.TargetVel2, slave.MotionData.Settings.TargetVel2SubIndex));
            xmlWriter.WriteEndElement();
            xmlWriter.WriteStartElement(AppStrings.ResourceStrings.eD());
            xmlWriter.WriteComment(AppStrings.ResourceStrings.ed());
            xmlWriter.WriteString(axis1 ? string.Format(AppStrings.ResourceStrings.Ey(), slave.MotionData.Settings.CoeOpMode1, slave.MotionData.Settings.CoeOpMode1SubIndex) : string.Format(AppStrings.ResourceStrings.Ey(), slave.MotionData.Settings.CoeOpMode2, slave.MotionData.Settings.CoeOpMode2SubIndex));
            xmlWriter.WriteEndElement();
        }

        /// <summary>
        /// Each guard returns false without touching the file system when InternalError.Assert
        /// returns true for its check: a null device, or a null or empty fileName. noDcm is passed
        /// through and only decides the value of the EQ element.
        /// </summary>
        public static bool Generate(EcDevice device, string fileName, bool noDcm = false)
        {
            if (InternalError.Assert(device != null, AppStrings.ResourceStrings.EB()))
            {
                return false;
            }
            if (InternalError.Assert(!string.IsNullOrEmpty(fileName), AppStrings.ResourceStrings.Eb()))
            {
                return false;
            }
            EcMotionDemoConfigFile file = new EcMotionDemoConfigFile();
            return file.WriteConfigFile(device, fileName, noDcm);
        }

        /// <summary>
        /// Writes the whole document in one pass and returns true only if no exception occurred.
        /// The element order is fixed by the sequence of Start and End calls, so a new element
        /// needs its WriteStartElement and WriteEndElement placed inside the right group.
        /// </summary>
        private bool WriteConfigFile(EcDevice device, string fileName, bool noDcm)
        {
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                // Indentation is applied only when the engine default asks for it. Otherwise the
                // writer keeps its default settings and writes no indentation.
                if (EcEniEngine.EcEniEngineDefaults.IndentXmlFiles)
                {
                    settings.Indent = true;
                    settings.IndentChars = EcEniEngine.EcEniEngineDefaults.IndentCharsForXmlFiles;
                }
                // XmlWriter.Create opens or overwrites fileName. Disposing the writer at the end
                // of the using block flushes and closes the file, including when an exception
                // leaves the block early.
                using (XmlWriter xmlWriter = XmlWriter.Create(fileName, settings))
                {
                    xmlWriter.WriteStartDocument();
                    // EC is the root and Ec its first child. The device-wide settings below are
                    // children of Ec until Ec is closed.
                    xmlWriter.WriteStartElement(AppStrings.ResourceStrings.EC());
                    xmlWriter.WriteStartElement(AppStrings.ResourceStrings.Ec());
                    xmlWriter.WriteStartElement(AppStrings.ResourceStrings.ED());
                    // Boolean settings are written as one of the two resource strings T() or S(),
                    // not as true or false.
                    xmlWriter.WriteString(device.MotionData.Settings.EnableRas ? AppStrings.ResourceStrings.T() : AppStrings.ResourceStrings.S());
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement(AppStrings.ResourceStrings.Ed());
                    xmlWriter.WriteString(device.MotionData.Settings.Port.ToString());
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement(AppStrings.ResourceStrings.EE());
                    xmlWriter.WriteComment(AppStrings.ResourceStrings.Ee());
                    xmlWriter.WriteString(device.SettingsData.CycleTimeUs.ToString());
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement(AppStrings.ResourceStrings.EF());
                    xmlWriter.WriteComment(AppStrings.ResourceStrings.Ef());
                    // With AuxClock set, this element repeats the cycle time already written to
                    // EE; without it, the element gets S().
                    xmlWriter.WriteString(device.MotionData.Settings.AuxClock ? device.SettingsData.CycleTimeUs.ToString() : AppStrings.ResourceStrings.S());
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement(AppStrings.ResourceStrings.EG());
                    xmlWriter.WriteComment(AppStrings.ResourceStrings.Eg());
                    xmlWriter.WriteString(device.MotionData.Settings.CpuAffinity.ToString());
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement(AppStrings.ResourceStrings.EH());
                    xmlWriter.WriteComment(AppStrings.ResourceStrings.Eh());
                    // All of these comments come before the LinkLayerMotion text, so they appear
                    // inside this element ahead of its value.
                    xmlWriter.WriteComment(AppStrings.ResourceStrings.EI());
                    xmlWriter.WriteComment(AppStrings.ResourceStrings.Ei());
                    xmlWriter.WriteComment(AppStrings.ResourceStrings.EJ());
                    xmlWriter.WriteComment(AppStrings.ResourceStrings.Ej());
                    xmlWriter.WriteComment(AppStrings.ResourceStrings.EK());
                    xmlWriter.WriteComment(AppStrings.ResourceStrings.Ek());
                    xmlWriter.WriteString(device.MotionData.Settings.LinkLayerMotion);
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement(AppStrings.ResourceStrings.EL());
                    xmlWriter.WriteComment(AppStrings.ResourceStrings.El());
                    xmlWriter.WriteString(device.MotionData.Settings.EniPathMotion);
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement(AppStrings.ResourceStrings.EM());
                    xmlWriter.WriteComment(AppStrings.ResourceStrings.Em());
                    xmlWriter.WriteString(device.MotionData.Settings.VerbosityLevel.ToString());
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement(AppStrings.ResourceStrings.EN());
                    xmlWriter.WriteComment(AppStrings.ResourceStrings.En());
                    // EN always receives S(), whatever the device settings are.
                    xmlWriter.WriteString(AppStrings.ResourceStrings.S());
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement(AppStrings.ResourceStrings.EO());
                    xmlWriter.WriteComment(AppStrings.ResourceStrings.Eo());
                    xmlWriter.WriteString(device.MotionData.Settings.PerfMeasurement ? AppStrings.ResourceStrings.T() : AppStrings.ResourceStrings.S());
                    xmlWriter.WriteEndElement();
                    // Closes Ec. EP, opened next, is the second child of the root and holds the
                    // remaining entries and all drives.
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement(AppStrings.ResourceStrings.EP());
                    xmlWriter.WriteComment(AppStrings.ResourceStrings.Ep());
                    xmlWriter.WriteStartElement(AppStrings.ResourceStrings.EQ());
                    xmlWriter.WriteComment(AppStrings.ResourceStrings.Eq());
                    xmlWriter.WriteString(noDcm ? AppStrings.ResourceStrings.T() : AppStrings.ResourceStrings.S());
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement(AppStrings.ResourceStrings.ER());
                    xmlWriter.WriteComment(AppStrings.ResourceStrings.Er());
                    // Half the cycle time multiplied by 1000. The division runs first, so with
                    // integer values an odd cycle time loses its half: 1000 gives 500000, while
                    // 125 gives 62 * 1000 = 62000 rather than 62500.
                    xmlWriter.WriteString(((device.SettingsData.CycleTimeUs / 2) * 1000).ToString());
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteStartElement(AppStrings.ResourceStrings.ES());
                    xmlWriter.WriteComment(AppStrings.ResourceStrings.Es());
                    // ES always receives T().
                    xmlWriter.WriteString(AppStrings.ResourceStrings.T());
                    xmlWriter.WriteEndElement();
                    // driveIndex numbers drive elements across all slaves and axes, starting at 1
                    // and without gaps. For example, a first slave with both axes active gives ET1
                    // for axis 1 and ET2 for axis 2. A second slave with only axis 2 active gives
                    // ET3, and a slave with neither axis active adds nothing.
                    uint driveIndex = 0;
                    foreach (EcSlave slave in device.Slaves)
                    {
                        if (slave.MotionData.Settings.Axis1Active)
                        {
                            driveIndex++;
                            xmlWriter.WriteStartElement($"{AppStrings.ResourceStrings.ET()}{driveIndex}");
                            this.CreateDriveXml(slave, xmlWriter, true);
                            xmlWriter.WriteEndElement();
                        }
                        if (slave.MotionData.Settings.Axis2Active)
                        {
                            driveIndex++;
                            xmlWriter.WriteStartElement($"{AppStrings.ResourceStrings.ET()}{driveIndex}");
                            this.CreateDriveXml(slave, xmlWriter, false);
                            xmlWriter.WriteEndElement();
                        }
                    }
                    // Closes EP and then the root. No WriteEndDocument call follows; disposing the
                    // writer completes the document.
                    xmlWriter.WriteEndElement();
                    xmlWriter.WriteEndElement();
                }
            }
            catch (Exception ex)
            {
                // Any exception, from creating the file to reading a setting, is logged here and
                // turned into false. A file already created by XmlWriter.Create is closed by the
                // using block but stays on disk with whatever was written so far.
                LogManager.GlobalLogger.LogException(AppStrings.ResourceStrings.Et(), ex);
                return false;
            }
            return true;
        }
    }
}
