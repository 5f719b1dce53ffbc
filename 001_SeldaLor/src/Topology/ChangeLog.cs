/*
 * Keeps an ordered list of configuration commands. Each command is a kind code plus arguments,
 * held both as serialized strings (type name and XML from the shared EcTypeSerializer) and as
 * objects that are deserialized on first use. Kinds below Code101 are device-level, and
 * GetGroupIdIndex says which of their arguments holds a group id, if any; the other kinds name
 * their group in their first argument. BuildBatches walks the list once, in order, and sorts the
 * records into device-level commands and per-id groups, so the order of Commands decides the
 * grouping. Records come from CreateEntry or the Add methods and are changed through SetValues,
 * SetGroupId or ReplaceEntry.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml.Serialization;
using SeldaLor.UpgradeV30.SeldaLor.UpgradeV15;

namespace Topology
{
    class ChangeLog
    {
        /// <summary>
        /// Two ranges: 0 to 38 and 101 to 147, since Code101 restarts the numbering. Comparisons
        /// against Code101 in this class split device-level kinds from group kinds, so a new kind's
        /// value decides how it is handled.
        /// </summary>
        public enum ChangeKind
        {
            Code0 = 0,
            Code1,
            Code2,
            Code3,
            Code4,
            Code5,
            Code6,
            Code7,
            Code8,
            Code9,
            Code10,
            Code11,
            Code12,
            Code13,
            Code14,
            Code15,
            Code16,
            Code17,
            Code18,
            Code19,
            Code20,
            Code21,
            Code22,
            Code23,
            Code24,
            Code25,
            Code26,
            Code27,
            Code28,
            Code29,
            Code30,
            Code31,
            Code32,
            Code33,
            Code34,
            Code35,
            Code36,
            Code37,
            Code38,
            /// <summary>
            /// BuildBatches handles Code101 and above as group commands, while GetGroupIdIndex and
            /// TraceCommands test for values strictly above Code101.
            /// </summary>
            Code101 = 101,
            Code102,
            Code103,
            Code104,
            Code105,
            Code106,
            Code107,
            Code108,
            Code109,
            Code110,
            Code111,
            Code112,
            Code113,
            Code114,
            Code115,
            Code116,
            Code117,
            Code118,
            Code119,
            Code120,
            Code121,
            Code122,
            Code123,
            Code124,
            Code125,
            Code126,
            Code127,
            Code128,
            Code129,
            Code130,
            Code131,
            Code132,
            Code133,
            Code134,
            Code135,
            Code136,
            Code137,
            Code138,
            Code139,
            Code140,
            Code141,
            Code142,
            Code143,
            Code144,
            Code145,
            Code146,
            Code147,
        }

        /// <summary>
        /// Список настроек. Начинается с команды устройства
        /// </summary>
        private List<ChangeRecord> commands;
        /// <summary>
        /// Список настроек. Начинается с команды устройства
        /// </summary>
        public List<ChangeRecord> Commands
        {
            get { return this.commands; }
            set { this.commands = value; }
        }

        /// <summary>
        /// Сериализтор для конфигурации
        /// </summary>
        public EcTypeSerializer Serializer
        {
            // Every ChangeLog shares the one EcTypeSerializer instance.
            get { return EcTypeSerializer.Instance; }
        }

        /// <summary>
        /// Создание пустой конфигурации
        /// </summary>
        public ChangeLog()
        {
            this.Commands = new List<ChangeRecord>();
        }

        /// <summary>
        /// Метод создания настройки
        /// </summary>
        public static ChangeRecord CreateEntry(ChangeKind kind, object value)
        {
            // A call with an object[] argument binds to the array overload instead, so an array is
            // never wrapped as a single value.
            return CreateEntry(kind, new object[] { value });
        }

        /// <summary>
        /// Метод создания параметра однойнастройки
        /// </summary>
        public static ChangeRecord CreateEntry(ChangeKind kind, object[] values)
        {
            var record = new ChangeRecord();
            record.Operation = kind;
            // Each string is a type name plus XML. An entry is null where no serializer could be
            // built, and a null value makes Serialize throw.
            record.Args = values.Select(value => EcTypeSerializer.Instance.Serialize(value)).ToArray();
            // Stores the caller's own array, so GetValues returns these objects without
            // deserializing.
            record.Values = values;

            return record;
        }

        /// <summary>
        /// Замена данных в конфигурации на другие, уже созданные настройки
        /// </summary>
        public static void ReplaceEntry(List<ChangeRecord> list, ChangeRecord entry, ChangeRecord[] replacements)
        {
            // The snapshot is taken before Clear so the same list object is rebuilt in place.
            // Example: [A,B,C] with entry B and replacements [X,Y] becomes [A,X,Y,C]; only the
            // first occurrence of the entry is replaced.
            var items = list.ToArray();
            var position = list.IndexOf(entry);

            list.Clear();
            
            for (var i = 0; i < position; i++)
            {
                list.Add(items[i]);
            }

            for (var j = 0; j < replacements.Length; j++)
            {
                list.Add(replacements[j]);
            }

            // If the entry is absent, position is -1: the first loop adds nothing and this one
            // starts at 0, so [A,B,C] becomes [X,Y,A,B,C].
            for (var k = position +1; k < items.Length; k++)
            {
                list.Add(items[k]);
            }
        }

        /// <summary>
        /// Метод создает пустую настройку и добавляет ее в конфигурацию
        /// </summary>
        public void AddEntry(ChangeKind kind)
        {
            var list = Commands;
            var record = new ChangeRecord();
            record.Operation = kind;
            // Null Args make GetValues throw ArgumentNullException from Select. BuildBatches reads
            // arguments only for group kinds and for the device kinds listed in GetGroupIdIndex.
            record.Args = null;
            record.Values = null;
            list.Add(record);
        }

        /// <summary>
        /// Метод добавляет комманду в конфигурацию
        /// </summary>
        public void AddValue(ChangeKind kind, object value)
        {
            var record = CreateEntry(kind, value);

            Commands.Add(record);
        }

        /// <summary>
        /// Метод добавляет комманду с параментрами в конфигурацию
        /// </summary>
        public void AddValues(ChangeKind kind, object[] values)
        {
            var record = CreateEntry(kind, values);

            Commands.Add(record);
        }

        /// <summary>
        /// Метод добавляет настройку, но не присваивает параметры. Присваиваются только строковые параметры
        /// </summary>
        public void AddEntryWithArgs(ChangeKind kind, string[] args)
        {
            var list = Commands;
            var record = new ChangeRecord();
            record.Operation = kind;
            record.Args = args;
            // Values stays null, so the first GetValues call deserializes these strings, each a
            // type name, ';' and XML.
            record.Values = null;

            list.Add(record);
        }

        /// <summary>
        /// Метод парсит все строковые параметры настройки в серилазиуемые объекты
        /// </summary>
        public object[] GetValues(ChangeRecord record)
        {
            if (record.Values == null)
            {
                // Deserializes once and keeps the result on the record; later calls return the
                // same array.
                record.Values = record.Args.Select(arg => this.Serializer.Deserialize(arg)).ToArray();
            }

            return record.Values;
        }

        /// <summary>
        /// Индекс параметра с идентификатором
        /// </summary>
        int GetGroupIdIndex(ChangeRecord record)
        {
            // Group kinds carry their id first. Code101 is not above itself, so it goes through
            // the checks below and gets -1.
            if (record.Operation > ChangeKind.Code101)
            {
                return 0;
            }

            // Example: a Code8 record returns 2, so GetGroupId reads its third value.
            if (record.Operation == ChangeKind.Code8 ||
                record.Operation == ChangeKind.Code10 ||
                record.Operation == ChangeKind.Code9 ||
                record.Operation == ChangeKind.Code20)
            {
                return 2;
            }

            if (record.Operation == ChangeKind.Code12 ||
                record.Operation == ChangeKind.Code36)
            {
                return 1;
            }

            if (record.Operation == ChangeKind.Code13 ||
                record.Operation == ChangeKind.Code27)
            {
                return 2;
            }

            if (record.Operation == ChangeKind.Code31 ||
                record.Operation == ChangeKind.Code32 ||
                record.Operation == ChangeKind.Code37)
            {
                return 2;
            }

            if (record.Operation == ChangeKind.Code30 ||
                record.Operation == ChangeKind.Code33)
            {
                return 1;
            }

            // -1 means no id argument; GetGroupId then returns 0, and BuildBatches puts the record
            // among the device-level commands.
            return -1;
        }

        /// <summary>
        /// Метод возвращает числовой параметр
        /// </summary>
        public uint GetGroupId(ChangeRecord record)
        {
            var index = GetGroupIdIndex(record);
            if (index != -1)
            {
                // Unboxing: the stored value must be a boxed uint, otherwise InvalidCastException
                // is thrown.
                return (uint)GetValues(record)[index];
            }

            // Zero also results from an id argument equal to 0, and BuildBatches treats both cases
            // alike.
            return 0;
        }

        /// <summary>
        /// Метод принимает числовой параметр
        /// </summary>
        public bool SetGroupId(ChangeRecord record, uint id)
        {
            var index = GetGroupIdIndex(record);
            if (index == -1)
            {
                return false;
            }

            // Works on a copy, so the old record's Values are left as they were.
            var values = GetValues(record).ToList();
            values[index] = id;
            var position = Commands.IndexOf(record);

            // The record is replaced, not edited: CreateEntry re-serializes every value, and
            // references to the old record no longer match Commands. A record missing from
            // Commands gives position -1, and the indexer throws ArgumentOutOfRangeException.
            Commands[position] = CreateEntry(record.Operation, values.ToArray());

            return true;
        }

        /// <summary>
        /// Метод обновляет существующую настройку новыми параметрами
        /// </summary>
        public void SetValues(ChangeRecord record, object[] values)
        {
            // Edits the record in place, unlike SetGroupId, and sets both forms together so Args
            // and Values agree.
            record.Args = values.Select(value => this.Serializer.Serialize(value)).ToArray();
            record.Values = values;
        }

        /// <summary>
        /// Вспомогательный метод для хэширования данных
        /// </summary>
        public string ComputeHash(object value)
        {
            // The text passed to the hash includes the type-name prefix as well as the XML.
            return EcEniEngine.EcHash.Compute(this.Serializer.Serialize(value));
        }

        /// <summary>
        /// Метод собирает настройки в диевайс
        /// </summary>
        public ChangeSnapshot BuildBatches()
        {
            // Создание нового объекта результиюирующей команды
            var snapshot = new ChangeSnapshot();
            // Добавление всех команд в общий список
            foreach (var record in Commands)
            {
                // Group id 0 covers kinds with no id index as well as records whose id value is 0.
                if (record.Operation < ChangeKind.Code101)
                {
                    // Device
                    // Идентификтор устройства
                    var groupId = this.GetGroupId(record);
                    if (groupId == 0)
                    {
                        // Устройство всегда идет до слэйвов, и перед всеми командами слэйвов
                        snapshot.Commands.Add(record);
                    }
                    else
                    {
                        // Only unmarked groups take new records; once a group is marked, a device
                        // record with the same id opens a new group.
                        var group = snapshot.Groups.FirstOrDefault(g => g.GroupId == groupId && !g.IsMarked);
                        if (group == null)
                        {
                            var newGroup = new CommandGroup();
                            newGroup.GroupId = groupId;
                            group = newGroup;
                            snapshot.Groups.Add(group);
                        }
                        group.Commands.Add(record);
                    }
                }
                else
                {
                    // Slave
                    var resultId = (uint)this.GetValues(record)[0];
                    // Group records never create a group: if there is no unmarked group with that
                    // id, the record is left out of the snapshot. Example: for G(id 5), S1(5),
                    // Code122(5), S2(5), G2(id 5), S3(5), the first group gets G, S1 and Code122
                    // and is marked, S2 is dropped, and a second group gets G2 and S3.
                    var slaveGroup = snapshot.Groups.FirstOrDefault(g => g.GroupId == resultId && !g.IsMarked);
                    if (slaveGroup != null)
                    {
                        slaveGroup.Commands.Add(record);
                        // Code122 is added to the group first and then closes it.
                        if (record.Operation == ChangeKind.Code122)
                        {
                            slaveGroup.IsMarked = true;
                        }
                    }
                }
            }

            return snapshot;
        }

        /// <summary>
        /// Вывод списка команд в трассировку
        /// </summary>
        public void TraceCommands(ChangeRecord marked = null)
        {
            Trace.WriteLine(Localization.Messages.vD());
            foreach (var record in Commands)
            {
                // IndexOf compares by reference, so a record listed twice shows its first index
                // both times.
                var line = string.Format(Localization.Messages.vQ(), Commands.IndexOf(record), record.Operation.ToString());
                // Reference comparison; only the passed record gets the prefix.
                if (record == marked)
                {
                    line = Localization.Messages.vq() + line;
                }

                if (record.Operation == ChangeKind.Code8 ||
                    record.Operation == ChangeKind.Code10 ||
                    record.Operation == ChangeKind.Code20)
                {
                    // GetValues may deserialize Args here and store Values on the record as a side
                    // effect.
                    var first = this.GetValues(record);
                    line += string.Format(Localization.Messages.vR(), new object[]
					{
						first[0],
						first[2]
					});
                }

                if (record.Operation == ChangeKind.Code30 ||
                    record.Operation == ChangeKind.Code33 ||
                    record.Operation == ChangeKind.Code27 ||
                    record.Operation == ChangeKind.Code14)
                {
                    var second = this.GetValues(record);
                    line += string.Format(Localization.Messages.vR(), new object[]
					{
						second[0],
						second[1]
					});
                }

                // Strictly above Code101, matching GetGroupIdIndex, so Code101 shows no value.
                if (record.Operation > ChangeKind.Code101)
                {
                    var third = this.GetValues(record);
                    line += string.Format(Localization.Messages.vr(), new object[]
					{
						third[0]
					});
                }

                Trace.WriteLine(Localization.Messages.vF() + line);
            }
            Trace.WriteLine(Localization.Messages.vg());
        }

        /// <summary>
        /// Телло команды контроллера, может хранить сжатый параметр и парамеры в массиве
        /// </summary>
        public class ChangeRecord
        {
            /// <summary>
            /// Команда
            /// </summary>
            private ChangeKind operation;
            /// <summary>
            /// Команда
            /// </summary>
            public ChangeKind Operation
            {
                get { return this.operation; }
                set { this.operation = value; }
            }

            /// <summary>
            /// Параметры сериализованные
            /// </summary>
            private string[] args;
            /// <summary>
            /// Параметры сериализованные
            /// </summary>
            public string[] Args
            {
                get { return this.args; }
                set { this.args = value; }
            }

            /// <summary>
            /// параметры дексериализованные
            /// </summary>
            private object[] values;
            /// <summary>
            /// параметры дексериализованные
            /// </summary>
            [XmlIgnore]
            public object[] Values
            {
                // XmlIgnore keeps Values out of a record's XML, so a deserialized record starts
                // with null Values, and GetValues rebuilds them from Args.
                get { return this.values; }
                set { this.values = value; }
            }

            public override string ToString()
            {
                return this.Operation.ToString();
            }
        }

        /// <summary>
        /// Финальное устройство
        /// </summary>
        public class ChangeSnapshot
        {
            /// <summary>
            /// Список настроек устройства
            /// </summary>
            private List<ChangeRecord> commands;
            /// <summary>
            /// Список настроек устройства
            /// </summary>
            public List<ChangeRecord> Commands
            {
                get { return this.commands; }
                set { this.commands = value; }
            }

            /// <summary>
            /// Список слэйвов с настройками
            /// </summary>
            private List<CommandGroup> groups;
            /// <summary>
            /// Список слэйвов с настройками
            /// </summary>
            public List<CommandGroup> Groups
            {
                get { return this.groups; }
                set { this.groups = value; }
            }

            public ChangeSnapshot()
            {
                this.Commands = new List<ChangeRecord>();
                this.Groups = new List<CommandGroup>();
            }

            public override string ToString()
            {
                // Reports the count of device-level commands and the count of groups.
                return string.Format(Localization.Messages.aCU(), Commands.Count, Groups.Count);
            }
        }

        /// <summary>
        /// Команды для слэйва
        /// </summary>
        public class CommandGroup
        {
            /// <summary>
            /// Команды для слэйва
            /// </summary>
            private List<ChangeRecord> commands;
            /// <summary>
            /// Команды для слэйва
            /// </summary>
            public List<ChangeRecord> Commands
            {
                get { return this.commands; }
                set { this.commands = value; }
            }

            /// <summary>
            /// ИД слэйва
            /// </summary>
            private uint groupId;
            /// <summary>
            /// ИД слэйва
            /// </summary>
            public uint GroupId
            {
                get { return this.groupId; }
                set { this.groupId = value; }
            }

            private bool isMarked;
            public bool IsMarked
            {
                // Set by BuildBatches when a Code122 record joins the group; from then on
                // BuildBatches adds no more records to it.
                get { return this.isMarked; }
                set { this.isMarked = value; }
            }

            public CommandGroup()
            {
                this.Commands = new List<ChangeRecord>();
            }

            public override string ToString()
            {
                var str = string.Format(Localization.Messages.aCu(), GroupId, Commands.Count);
                if (this.IsMarked)
                {
                    str += Localization.Messages.aCV();
                }
                return str;
            }
        }
    }
}
