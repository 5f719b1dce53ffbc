/*
 * Holds one configuration record as a name, description, flags, a small image, language and sort
 * ids, a hash and a dictionary of named EcEmiGroup objects, and converts it to and from XML. The
 * constructor builds the fixed set of default groups and properties, and every later read depends
 * on them, because ReadXml only fills groups that already exist. WriteToStream renders the record
 * through WriteXml, which hands each group to EcEmiGroup.WriteXml; Save, Export, Clone and
 * BuildHash all go through it. Load parses a stream into an XPath document and passes the root
 * element to ReadXml, which hands matching group elements to EcEmiGroup.ReadXml.
 */
namespace SeldaLor
{
    using EcEniEngine;
    using EcResources;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Xml;
    using System.Xml.XPath;
    using Logger = EcResources.Logger;

    public class EcEmi
    {
        public const string MasterGrpName = "Master";
        public const string LocalSystemGrpName = "LocalSystem";
        public const string RemoteSystemGrpName = "RemoteSystem";
        public const string OfflineDiagnosisGrpName = "OfflineDiagnosis";
        public const string SimulatorFunctionsGrpName = "SimulatorFunctions";
        public const string DcGrpName = "DC";
        public const string FeaturesGrpName = "Features";
        public const string ParamsGrpName = "Params";
        public const string ScriptsGrpName = "Scripts";
        /// <summary>
        /// Optional image bytes; WriteXml emits them only when not null, and BuildHash blanks them
        /// so the image never takes part in the hash.
        /// </summary>
        private byte[] imageData16X14;
        private string name;
        private string fileName;
        private string description;
        private bool readOnly;
        private bool simulator;
        private bool linkedSimulator;
        private int languageId;
        private int sortId;
        /// <summary>
        /// Stored hash text. BuildHash returns a fresh value without storing it here, and blanks
        /// this field while hashing so the old value is not part of its own input.
        /// </summary>
        private string hash;
        /// <summary>
        /// Groups keyed by group name. Within this class only AddGroup adds entries, and ReadXml
        /// updates existing groups without adding or removing any.
        /// </summary>
        private Dictionary<string, EcEmiGroup> groups;

        public byte[] ImageData16X14
        {
            get { return this.imageData16X14; }
            set { this.imageData16X14 = value; }
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public string FileName
        {
            get { return this.fileName; }
            set { this.fileName = value; }
        }

        public string Description
        {
            get { return this.description; }
            set { this.description = value; }
        }

        public bool ReadOnly
        {
            get { return this.readOnly; }
            set { this.readOnly = value; }
        }

        public bool Simulator
        {
            get { return this.simulator; }
            set { this.simulator = value; }
        }

        public bool LinkedSimulator
        {
            get { return this.linkedSimulator; }
            set { this.linkedSimulator = value; }
        }

        public int LanguageId
        {
            get { return this.languageId; }
            set { this.languageId = value; }
        }

        public int SortId
        {
            get { return this.sortId; }
            set { this.sortId = value; }
        }

        public string Hash
        {
            get { return this.hash; }
            set { this.hash = value; }
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so internal callers that change it
        /// change this record's groups directly.
        /// </summary>
        internal Dictionary<string, EcEmiGroup> GetGroups()
        {
            return this.groups;
        }

        private void SetGroups(Dictionary<string, EcEmiGroup> value)
        {
            this.groups = value;
        }

        /// <summary>
        /// Each group accessor looks up the same key that InitializeDefaultGroups registers for
        /// that group, so on a constructed instance all nine resolve to a group; GetGroup yields
        /// null only for an empty or unregistered key.
        /// </summary>
        public EcEmiGroup MasterGrp
        {
            get { return this.GetGroup(AppStrings.ResourceStrings.Gs()); }
        }

        public EcEmiGroup LocalSystemGrp
        {
            get { return this.GetGroup(AppStrings.ResourceStrings.GT()); }
        }

        public EcEmiGroup RemoteSystemGrp
        {
            get { return this.GetGroup(AppStrings.ResourceStrings.Gt()); }
        }

        public EcEmiGroup OfflineDiagnosisGrp
        {
            get { return this.GetGroup(AppStrings.ResourceStrings.GU()); }
        }

        public EcEmiGroup SimulatorFunctionsGrp
        {
            get { return this.GetGroup(AppStrings.ResourceStrings.Gu()); }
        }

        public EcEmiGroup DcGrp
        {
            get { return this.GetGroup(AppStrings.ResourceStrings.GV()); }
        }

        public EcEmiGroup FeaturesGrp
        {
            get { return this.GetGroup(AppStrings.ResourceStrings.Gv()); }
        }

        public EcEmiGroup ParamsGrp
        {
            get { return this.GetGroup(AppStrings.ResourceStrings.GW()); }
        }

        public EcEmiGroup ScriptsGrp
        {
            get { return this.GetGroup(AppStrings.ResourceStrings.Gw()); }
        }

        /// <summary>
        /// The dictionary must exist before InitializeDefaultGroups runs, since AddGroup writes
        /// into it through GetGroups. LinkedSimulator, LanguageId and SortId are not assigned here
        /// and keep the field defaults false and 0.
        /// </summary>
        public EcEmi()
        {
            this.SetGroups(new Dictionary<string, EcEmiGroup>());
            this.ImageData16X14 = null;
            this.Name = AppStrings.ResourceStrings.GX();
            this.Description = AppStrings.ResourceStrings.Gx();
            this.ReadOnly = false;
            this.Simulator = false;
            this.Hash = AppStrings.ResourceStrings.N();
            this.InitializeDefaultGroups();
        }

        /// <summary>
        /// Computes a hash over the XML this record serializes to, with Hash and the image
        /// temporarily blanked; a null record returns null. Because the input is the full
        /// WriteToStream output, any change to name, description, flags, ids or any group or
        /// property changes the result, and so can the indentation settings in EcEniEngineDefaults,
        /// which alter the bytes written.
        /// </summary>
        public static string BuildHash(EcEmi emi)
        {
            if (Logger.InternalError.AssertArgument(emi != null, AppStrings.ResourceStrings.GY()))
            {
                return null;
            }

            using (MemoryStream stream = new MemoryStream())
            {
                // Keep the current hash and replace it with the constructor's default value, so
                // the hash written into the XML never feeds into the new hash.
                string hash = emi.Hash;
                emi.Hash = AppStrings.ResourceStrings.N();
                // The image is excluded the same way; with it null, WriteXml skips the image
                // element entirely.
                byte[] imageData16X = emi.ImageData16X14;
                emi.ImageData16X14 = null;
                emi.WriteToStream(stream);
                // Restore both fields so the caller's record is left as it was; the returned
                // string is never assigned to Hash here.
                emi.ImageData16X14 = imageData16X;
                emi.Hash = hash;
                // The stream holds the complete document at this point, because WriteToStream
                // copies its buffered output into it before returning.
                return EcTypeConverter.ConvertByteArrayToString(EcHash.Compute(stream.ToArray()));
            }
        }

        /// <summary>
        /// Resolves a group by key. An empty name or a key not in the dictionary each return null
        /// once AssertArgument returns true, instead of the KeyNotFoundException the dictionary
        /// indexer would throw.
        /// </summary>
        private EcEmiGroup GetGroup(string groupName)
        {
            if (Logger.InternalError.AssertArgument(!string.IsNullOrEmpty(groupName), AppStrings.ResourceStrings.Gy()))
            {
                return null;
            }

            if (Logger.InternalError.AssertArgument(this.GetGroups().ContainsKey(groupName), AppStrings.ResourceStrings.GZ()))
            {
                return null;
            }

            return this.GetGroups()[groupName];
        }

        /// <summary>
        /// Registers nine groups in this order: master, features, local system, remote system,
        /// offline diagnosis, simulator functions, DC, scripts and params. Every property key
        /// within a group and every group key must be distinct, since AddProperty and AddGroup use
        /// Dictionary.Add, which throws on a duplicate. Properties given no value, type or Visible
        /// setting keep whatever EcEmiProperty sets by default.
        /// </summary>
        private void InitializeDefaultGroups()
        {
            // Master group: several properties are typed EUint32 or EBoolean, and the rest leave
            // DataType at its EcEmiProperty default.
            EcEmiGroup masterGroup = new EcEmiGroup
            {
                Visible = true
            };
            masterGroup.AddProperty(AppStrings.ResourceStrings.Gz(), new EcEmiProperty
            {
                Visible = true
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.Ci(), new EcEmiProperty
            {
                Visible = true,
                Value = AppStrings.ResourceStrings.V()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.GH(), new EcEmiProperty
            {
                Visible = true,
                Value = AppStrings.ResourceStrings.aI()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.CG(), new EcEmiProperty
            {
                Value = AppStrings.ResourceStrings.gA()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.GI(), new EcEmiProperty
            {
                Visible = false,
                Value = AppStrings.ResourceStrings.V()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.ga(), new EcEmiProperty
            {
                Value = AppStrings.ResourceStrings.gA()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.Gh(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EUint32,
                Visible = false,
                Value = AppStrings.ResourceStrings.S()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.gB(), new EcEmiProperty
            {
                Value = AppStrings.ResourceStrings.gb()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.Gi(), new EcEmiProperty
            {
                Value = AppStrings.ResourceStrings.gC()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.gc(), new EcEmiProperty
            {
                Value = AppStrings.ResourceStrings.gD()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.GJ(), new EcEmiProperty
            {
                Value = AppStrings.ResourceStrings.gd()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.Gj(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EUint32,
                Visible = true,
                Value = AppStrings.ResourceStrings.ah()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.gE(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EUint32,
                Value = AppStrings.ResourceStrings.S()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.ge(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EUint32,
                Value = AppStrings.ResourceStrings.T()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.gF(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = AppStrings.ResourceStrings.gf()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.gG(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = AppStrings.ResourceStrings.gf()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.FI(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = AppStrings.ResourceStrings.gg()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.Fj(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = AppStrings.ResourceStrings.gf()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.GB(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = AppStrings.ResourceStrings.gf()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.Fi(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EUint32,
                Value = AppStrings.ResourceStrings.S()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.gH(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EUint32,
                Value = AppStrings.ResourceStrings.S()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.FJ(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EUint32,
                Value = AppStrings.ResourceStrings.S()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.FK(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = AppStrings.ResourceStrings.gg()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.Fk(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = AppStrings.ResourceStrings.gg()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.gh(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = AppStrings.ResourceStrings.gg()
            });
            masterGroup.AddProperty(AppStrings.ResourceStrings.gI(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = AppStrings.ResourceStrings.gg()
            });
            // The last two master properties are keyed from Resources and Localization.Messages
            // rather than AppStrings.ResourceStrings, and take literal values.
            masterGroup.AddProperty(Resources.MASTER_BACKUP_SOURCE_PORT_IDX, new EcEmiProperty
            {
                Value = "0"
            });
            masterGroup.AddProperty(Localization.Messages.MasterGroupKey(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = "false"
            });
            this.AddGroup(AppStrings.ResourceStrings.Gs(), masterGroup);
            // Created hidden; its sixteen properties are EBoolean flags except two EString entries
            // and one EUint32 entry.
            EcEmiGroup featuresGroup = new EcEmiGroup
            {
                Visible = false
            };
            featuresGroup.AddProperty(AppStrings.ResourceStrings.FL(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = AppStrings.ResourceStrings.gf()
            });
            featuresGroup.AddProperty(AppStrings.ResourceStrings.cW(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = AppStrings.ResourceStrings.gf()
            });
            featuresGroup.AddProperty(AppStrings.ResourceStrings.Fl(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = AppStrings.ResourceStrings.gf()
            });
            featuresGroup.AddProperty(AppStrings.ResourceStrings.FM(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = AppStrings.ResourceStrings.gf()
            });
            featuresGroup.AddProperty(AppStrings.ResourceStrings.Fm(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = AppStrings.ResourceStrings.gf()
            });
            featuresGroup.AddProperty(AppStrings.ResourceStrings.gi(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Visible = false,
                Value = AppStrings.ResourceStrings.gg()
            });
            featuresGroup.AddProperty(AppStrings.ResourceStrings.gJ(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Visible = false,
                Value = AppStrings.ResourceStrings.gg()
            });
            featuresGroup.AddProperty(AppStrings.ResourceStrings.gj(), new EcEmiProperty
            {
                Visible = true,
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = AppStrings.ResourceStrings.gg()
            });
            featuresGroup.AddProperty(AppStrings.ResourceStrings.gK(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = AppStrings.ResourceStrings.gg()
            });
            featuresGroup.AddProperty(AppStrings.ResourceStrings.gk(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = AppStrings.ResourceStrings.gf()
            });
            featuresGroup.AddProperty(AppStrings.ResourceStrings.gL(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = AppStrings.ResourceStrings.gg()
            });
            featuresGroup.AddProperty(AppStrings.ResourceStrings.gl(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = AppStrings.ResourceStrings.gg()
            });
            featuresGroup.AddProperty(AppStrings.ResourceStrings.gM(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EString,
                Value = AppStrings.ResourceStrings.gm()
            });
            featuresGroup.AddProperty(AppStrings.ResourceStrings.gN(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EUint32,
                Value = AppStrings.ResourceStrings.S()
            });
            featuresGroup.AddProperty(AppStrings.ResourceStrings.gn(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EString,
                Value = AppStrings.ResourceStrings.N()
            });
            featuresGroup.AddProperty(AppStrings.ResourceStrings.gO(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = AppStrings.ResourceStrings.gf()
            });
            this.AddGroup(AppStrings.ResourceStrings.Gv(), featuresGroup);
            // Local system group: one visible EUint32 property with no explicit value and one
            // EBoolean property.
            EcEmiGroup localSystemGroup = new EcEmiGroup
            {
                Visible = true
            };
            localSystemGroup.AddProperty(AppStrings.ResourceStrings.GM(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EUint32,
                Visible = true
            });
            localSystemGroup.AddProperty(AppStrings.ResourceStrings.go(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = AppStrings.ResourceStrings.gg()
            });
            this.AddGroup(AppStrings.ResourceStrings.GT(), localSystemGroup);
            // Remote system group: two EUint32 properties and one hidden EString property among
            // untyped ones, followed by three Resources-keyed properties with literal values.
            EcEmiGroup remoteSystemGroup = new EcEmiGroup
            {
                Visible = true
            };
            remoteSystemGroup.AddProperty(AppStrings.ResourceStrings.gP(), new EcEmiProperty
            {
                Visible = true,
                Value = AppStrings.ResourceStrings.S()
            });
            remoteSystemGroup.AddProperty(AppStrings.ResourceStrings.gp(), new EcEmiProperty
            {
                Visible = true,
                Value = AppStrings.ResourceStrings.gQ()
            });
            remoteSystemGroup.AddProperty(AppStrings.ResourceStrings.gq(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EUint32,
                Visible = true,
                Value = AppStrings.ResourceStrings.gR()
            });
            remoteSystemGroup.AddProperty(AppStrings.ResourceStrings.gr(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EUint32,
                Visible = true,
                Value = AppStrings.ResourceStrings.S()
            });
            remoteSystemGroup.AddProperty(AppStrings.ResourceStrings.gS(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EString,
                Visible = false,
                Value = AppStrings.ResourceStrings.N()
            });
            remoteSystemGroup.AddProperty(Resources.MASTER_TIMEOUT_IDX, new EcEmiProperty
            {
                Value = "0"
            });
            remoteSystemGroup.AddProperty(Resources.MASTER_TARGET_AMS_NET_ID_IDX, new EcEmiProperty
            {
                Value = ""
            });
            remoteSystemGroup.AddProperty(Resources.MASTER_KEEP_ALIVE_TIME_IDX, new EcEmiProperty
            {
                Value = "0"
            });
            this.AddGroup(AppStrings.ResourceStrings.Gt(), remoteSystemGroup);
            // The offline diagnosis and simulator functions groups start empty and stay empty
            // after loading, because EcEmiGroup.ReadXml skips unknown properties in every group
            // except params.
            EcEmiGroup offlineDiagnosisGroup = new EcEmiGroup
            {
                Visible = true
            };
            this.AddGroup(AppStrings.ResourceStrings.GU(), offlineDiagnosisGroup);
            EcEmiGroup simulatorFunctionsGroup = new EcEmiGroup
            {
                Visible = true
            };
            this.AddGroup(AppStrings.ResourceStrings.Gu(), simulatorFunctionsGroup);
            // DC group: four visible properties set a data type but no value; two EBoolean ones
            // carry explicit values.
            EcEmiGroup dcGroup = new EcEmiGroup
            {
                Visible = true
            };
            dcGroup.AddProperty(AppStrings.ResourceStrings.GK(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EUint32,
                Visible = true
            });
            dcGroup.AddProperty(AppStrings.ResourceStrings.Gk(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Visible = true
            });
            dcGroup.AddProperty(AppStrings.ResourceStrings.gs(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = AppStrings.ResourceStrings.gg()
            });
            dcGroup.AddProperty(AppStrings.ResourceStrings.GL(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Visible = true
            });
            dcGroup.AddProperty(AppStrings.ResourceStrings.gT(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Value = AppStrings.ResourceStrings.gf()
            });
            dcGroup.AddProperty(AppStrings.ResourceStrings.Gl(), new EcEmiProperty
            {
                DataType = EcEmiProperty.EDataType.EBoolean,
                Visible = true
            });
            this.AddGroup(AppStrings.ResourceStrings.GV(), dcGroup);
            // Created hidden while each of its eight properties is marked visible; several entries
            // share the same default value.
            EcEmiGroup scriptsGroup = new EcEmiGroup
            {
                Visible = false
            };
            scriptsGroup.AddProperty(AppStrings.ResourceStrings.bS(), new EcEmiProperty
            {
                Visible = true,
                Value = AppStrings.ResourceStrings.gt()
            });
            scriptsGroup.AddProperty(AppStrings.ResourceStrings.bs(), new EcEmiProperty
            {
                Visible = true,
                Value = AppStrings.ResourceStrings.gU()
            });
            scriptsGroup.AddProperty(AppStrings.ResourceStrings.bT(), new EcEmiProperty
            {
                Visible = true,
                Value = AppStrings.ResourceStrings.gu()
            });
            scriptsGroup.AddProperty(AppStrings.ResourceStrings.bt(), new EcEmiProperty
            {
                Visible = true,
                Value = AppStrings.ResourceStrings.gV()
            });
            scriptsGroup.AddProperty(AppStrings.ResourceStrings.bU(), new EcEmiProperty
            {
                Visible = true,
                Value = AppStrings.ResourceStrings.gt()
            });
            scriptsGroup.AddProperty(AppStrings.ResourceStrings.bu(), new EcEmiProperty
            {
                Visible = true,
                Value = AppStrings.ResourceStrings.gv()
            });
            scriptsGroup.AddProperty(AppStrings.ResourceStrings.bV(), new EcEmiProperty
            {
                Visible = true,
                Value = AppStrings.ResourceStrings.gu()
            });
            scriptsGroup.AddProperty(AppStrings.ResourceStrings.bv(), new EcEmiProperty
            {
                Visible = true,
                Value = AppStrings.ResourceStrings.gV()
            });
            this.AddGroup(AppStrings.ResourceStrings.Gw(), scriptsGroup);
            // Starts empty; it is the one group whose ReadXml adds properties it does not already
            // hold, so its contents come from the loaded file. AddGroup gives it the name that
            // EcEmiGroup.ReadXml compares against.
            EcEmiGroup paramsGroup = new EcEmiGroup
            {
                Visible = true
            };
            this.AddGroup(AppStrings.ResourceStrings.GW(), paramsGroup);
        }

        /// <summary>
        /// Registers a group under a key. A null group or name returns early without adding; an
        /// existing key makes Dictionary.Add throw ArgumentException, so each group name can be
        /// registered once only.
        /// </summary>
        internal void AddGroup(string groupName, EcEmiGroup group)
        {
            if (Logger.InternalError.AssertArgument(group != null && groupName != null, AppStrings.ResourceStrings.gW()))
            {
                return;
            }

            // Name and key must agree: EcEmiGroup.ReadXml uses Name to detect the params group,
            // while GetGroup and ReadXml look groups up by key.
            group.Name = groupName;
            this.GetGroups().Add(group.Name, group);
        }

        /// <summary>
        /// Writes the record to the stream the global IO manager creates for this record's Name.
        /// Any failure, including one from CreateEmi, is logged with the description and not
        /// rethrown, so Save returns normally either way.
        /// </summary>
        public void Save()
        {
            try
            {
                // Disposing the stream closes it once WriteToStream has copied the complete
                // document into it.
                using (Stream stream = EcAppInstance.GlobalIoManager.CreateEmi(this.Name))
                {
                    this.WriteToStream(stream);
                }
            }
            catch (Exception exception)
            {
                Logger.LogManager.GlobalLogger.LogException(AppStrings.ResourceStrings.gw() + this.Description + AppStrings.ResourceStrings.L(), exception);
            }
        }

        /// <summary>
        /// Writes the same XML as Save to a caller-given path. An empty or null path returns
        /// without writing; IO errors are logged with the description and not rethrown.
        /// </summary>
        public void Export(string fileName)
        {
            if (Logger.InternalError.AssertArgument(!string.IsNullOrEmpty(fileName), null))
            {
                return;
            }

            try
            {
                // FileMode.Create replaces an existing file's contents and creates the file
                // otherwise.
                using (FileStream stream = File.Open(fileName, FileMode.Create, FileAccess.Write))
                {
                    this.WriteToStream(stream);
                }
            }
            catch (Exception exception)
            {
                Logger.LogManager.GlobalLogger.LogException(AppStrings.ResourceStrings.gX() + this.Description + AppStrings.ResourceStrings.L(), exception);
            }
        }

        /// <summary>
        /// Serializes the whole record into an in-memory buffer and only then copies it to the
        /// target, so if WriteXml throws, the target stream receives nothing. Indentation follows
        /// EcEniEngineDefaults.
        /// </summary>
        internal void WriteToStream(Stream stream)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            if (EcEniEngineDefaults.IndentXmlFiles)
            {
                settings.Indent = true;
                settings.IndentChars = EcEniEngineDefaults.IndentCharsForXmlFiles;
            }

            MemoryStream buffer = new MemoryStream();
            using (XmlWriter writer = XmlWriter.Create(buffer, settings))
            {
                writer.WriteStartDocument();
                this.WriteXml(writer);
                writer.WriteEndDocument();
                // Flush before rewinding: XmlWriter buffers internally, and without it the copied
                // buffer could miss the end of the document.
                writer.Flush();
                // Rewind so the copy starts at the XML declaration rather than at the end of the
                // buffer.
                buffer.Position = 0L;
                EcXmlUtility.CopyStream(buffer, stream);
            }
        }

        /// <summary>
        /// Writes the root element with one attribute, the scalar fields as child elements, then
        /// one element per group in dictionary enumeration order. ReadXml reads the same element
        /// names back, so a name changed here must change there too.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (Logger.InternalError.AssertArgument(writer != null, null))
            {
                return;
            }

            writer.WriteStartElement(AppStrings.ResourceStrings.gx());
            writer.WriteAttributeString(AppStrings.ResourceStrings.gY(), AppStrings.ResourceStrings.gy());
            writer.WriteElementString(AppStrings.ResourceStrings.Cb(), this.Name);
            writer.WriteElementString(AppStrings.ResourceStrings.gZ(), this.Description);
            // bool.ToString() writes True or False; ReadXml reads these through
            // EcXmlUtility.ParseBoolean.
            writer.WriteElementString(AppStrings.ResourceStrings.gz(), this.ReadOnly.ToString());
            writer.WriteElementString(AppStrings.ResourceStrings.HA(), this.Simulator.ToString());
            // Written only when true. When the element is absent, ReadXml leaves LinkedSimulator
            // untouched, so loading into a new record keeps the constructor's false.
            if (this.LinkedSimulator)
            {
                writer.WriteElementString(AppStrings.ResourceStrings.Ha(), this.LinkedSimulator.ToString());
            }

            // The image element appears only for a non-null image, as EcXmlUtility.ToHexBinary
            // text.
            if (this.ImageData16X14 != null)
            {
                writer.WriteElementString(AppStrings.ResourceStrings.HB(), EcXmlUtility.ToHexBinary(this.ImageData16X14));
            }

            writer.WriteElementString(AppStrings.ResourceStrings.Hb(), this.LanguageId.ToString());
            writer.WriteElementString(AppStrings.ResourceStrings.HC(), this.SortId.ToString());
            writer.WriteElementString(AppStrings.ResourceStrings.Hc(), this.Hash);
            // Each group writes itself, receiving the dictionary key as its name attribute;
            // ReadXml later matches groups by that attribute.
            foreach (KeyValuePair<string, EcEmiGroup> item in this.GetGroups())
            {
                item.Value.WriteXml(writer, item.Key);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Applies an XML element onto this record. Every element is optional: a missing element
        /// leaves the current value, so loading into a fresh instance falls back to the
        /// constructor's defaults. A null navigator, such as from a document without the expected
        /// root, returns without changes.
        /// </summary>
        internal void ReadXml(XPathNavigator navigator)
        {
            if (Logger.InternalError.AssertArgument(navigator != null, AppStrings.ResourceStrings.HD()))
            {
                return;
            }

            XPathNavigator xPathNavigator = navigator.SelectSingleNode(AppStrings.ResourceStrings.Cb());
            if (xPathNavigator != null)
            {
                this.Name = xPathNavigator.Value;
            }

            xPathNavigator = navigator.SelectSingleNode(AppStrings.ResourceStrings.gZ());
            if (xPathNavigator != null)
            {
                this.Description = xPathNavigator.Value;
            }

            xPathNavigator = navigator.SelectSingleNode(AppStrings.ResourceStrings.gz());
            if (xPathNavigator != null)
            {
                this.ReadOnly = EcXmlUtility.ParseBoolean(xPathNavigator.Value);
            }

            xPathNavigator = navigator.SelectSingleNode(AppStrings.ResourceStrings.HA());
            if (xPathNavigator != null)
            {
                this.Simulator = EcXmlUtility.ParseBoolean(xPathNavigator.Value);
            }

            xPathNavigator = navigator.SelectSingleNode(AppStrings.ResourceStrings.Ha());
            if (xPathNavigator != null)
            {
                this.LinkedSimulator = EcXmlUtility.ParseBoolean(xPathNavigator.Value);
            }

            xPathNavigator = navigator.SelectSingleNode(AppStrings.ResourceStrings.HB());
            if (xPathNavigator != null)
            {
                // The element text goes through EcXmlUtility.EncodeImage and the result replaces
                // the image.
                this.ImageData16X14 = EcXmlUtility.EncodeImage(xPathNavigator.Value);
            }

            xPathNavigator = navigator.SelectSingleNode(AppStrings.ResourceStrings.Hb());
            if (xPathNavigator != null)
            {
                // A parse result of int.MaxValue is not stored. For example, if ParseInt returns
                // 7, LanguageId becomes 7; if it returns 2147483647, LanguageId keeps its earlier
                // value. SortId below follows the same rule.
                int num = EcXmlUtility.ParseInt(xPathNavigator.Value, null, null);
                if (num != 2147483647)
                {
                    this.LanguageId = num;
                }
            }

            xPathNavigator = navigator.SelectSingleNode(AppStrings.ResourceStrings.HC());
            if (xPathNavigator != null)
            {
                int num2 = EcXmlUtility.ParseInt(xPathNavigator.Value, null, null);
                if (num2 != 2147483647)
                {
                    this.SortId = num2;
                }
            }

            xPathNavigator = navigator.SelectSingleNode(AppStrings.ResourceStrings.Hc());
            if (xPathNavigator != null)
            {
                this.Hash = xPathNavigator.Value;
            }

            // Group elements are matched by their name attribute, the key WriteXml wrote for each
            // group.
            XPathNodeIterator xPathNodeIterator = navigator.Select(AppStrings.ResourceStrings.Hd());
            while (xPathNodeIterator.MoveNext())
            {
                string attribute = xPathNodeIterator.Current.GetAttribute(AppStrings.ResourceStrings.Cb(), AppStrings.ResourceStrings.N());
                // Elements without a name, or whose name is not already a key, are skipped, so
                // loading never adds groups: extra groups in a file are dropped and groups missing
                // from it keep their defaults.
                if (!string.IsNullOrEmpty(attribute) && this.GetGroups().ContainsKey(attribute))
                {
                    this.GetGroups()[attribute].ReadXml(xPathNodeIterator.Current);
                }
            }
        }

        /// <summary>
        /// The stream is released only on success. If Load(Stream) throws, the catch runs and
        /// ReleaseStream is not called. Load(Stream) catches its own exceptions and returns false,
        /// and this overload passes that result on.
        /// </summary>
        public bool Load(string emiName)
        {
            // Fetches the named record's stream from the global IO manager and delegates parsing
            // to Load(Stream). A failure in GetReadEmiStream itself is also logged with the record
            // name and yields false.
            try
            {
                Stream readEmiStream = EcAppInstance.GlobalIoManager.GetReadEmiStream(emiName);
                bool loaded = this.Load(readEmiStream);
                ((IEcResFileIo)EcAppInstance.GlobalIoManager).ReleaseStream(readEmiStream);
                return loaded;
            }
            catch (Exception exception)
            {
                Logger.LogManager.GlobalLogger.LogException(AppStrings.ResourceStrings.HE() + emiName + AppStrings.ResourceStrings.L(), exception);
            }

            return false;
        }

        /// <summary>
        /// Parses the whole stream into an XPathDocument, then applies its root element through
        /// ReadXml. Any exception is logged and reported as false; fields already applied before a
        /// failure keep their new values.
        /// </summary>
        public bool Load(Stream stream)
        {
            try
            {
                // DTDs are ignored and XmlResolver is null, so no external entities or documents
                // are fetched while parsing.
                XmlReaderSettings readerSettings = new XmlReaderSettings
                {
                    DtdProcessing = DtdProcessing.Ignore,
                    XmlResolver = null
                };
                XPathDocument xPathDocument;
                // Disposing the reader does not close the stream, since CloseInput stays at its
                // default false; the caller owns the stream, which is why Load(string) releases it
                // itself.
                using (XmlReader reader = XmlReader.Create(stream, readerSettings))
                {
                    xPathDocument = new XPathDocument(reader);
                }

                // The root is selected by the same element name WriteXml writes; if it is absent,
                // ReadXml receives null and returns early, and this method still returns true.
                this.ReadXml(xPathDocument.CreateNavigator().SelectSingleNode(AppStrings.ResourceStrings.gx()));
                return true;
            }
            catch (Exception exception)
            {
                Logger.LogManager.GlobalLogger.LogException(AppStrings.ResourceStrings.GR(), exception);
            }

            return false;
        }

        /// <summary>
        /// Copies a record by writing it to memory and loading that XML into a new instance built
        /// with default groups. Every group and property in the source passes through the XML round
        /// trip, and the clone's Hash is then reset to the constructor's default, so it no longer
        /// carries the source's hash.
        /// </summary>
        public EcEmi Clone()
        {
            EcEmi ecEmi = new EcEmi();
            using (MemoryStream memoryStream = new MemoryStream())
            {
                // The write happens outside the try, so an exception from WriteToStream reaches
                // the caller instead of producing null.
                this.WriteToStream(memoryStream);
                try
                {
                    // Rewind so Load reads from the start of the written document.
                    memoryStream.Position = 0L;
                    ecEmi.Load(memoryStream);
                    ecEmi.Hash = AppStrings.ResourceStrings.N();
                    return ecEmi;
                }
                catch (Exception exception)
                {
                    Logger.LogManager.GlobalLogger.LogException(AppStrings.ResourceStrings.He(), exception);
                }
            }

            return null;
        }
    }
}
