/*
 * Converts parameter values between raw byte buffers, typed values, option positions and display
 * text for two parallel models: Segment with PropertyValue, chosen by DataKind, and Entry2 with
 * DataValue, chosen by RegisterKind. Most public operations come as one overload per model with
 * the same branch layout, testing single kinds or declaration-order ranges of the kind enum. Input
 * objects go through ParseBuffer, which hands them to ComposeNumber, ComposeText or ComposeOption
 * to build a fresh value, and FormatBuffer, FormatValue or ToHexString then render it. The static
 * boolean option lists are shared by all callers, and EvaluateWithText and FormatStoredBytes
 * briefly swap bytes inside the caller's own value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Localization;
using EcEniEngine;
using App.Outline;
using App.Engine;
using EcResources.Logger;

namespace Topology
{
    //
    // Summary:
    //     Static helper methods used to convert, encode, decode and compose strings
    //     in order to be able to show data in different ways.
    //
    internal class ValueConverter
    {
        //
        // Summary:
        //     Default options for 'boolean' values.
        //
        public static readonly List<Label> BooleanOptions;

        //
        // Summary:
        //     Default options for 'boolean' values.
        //
        public static readonly List<ChoiceOption> ExtendedBooleanOptions;

        /// <summary>
        /// Builds both boolean option lists once, before any static member is used. The entry built
        /// as true comes first with number 1 and the one built as false comes second with number 0,
        /// so option position 0 stands for true. ReadValue, ComposeOption and FormatBuffer all
        /// depend on this order and numbering. Changing it would turn stored booleans around.
        /// </summary>
        static ValueConverter()
        {
            //
            // Static boolean (default) values
            //

            // Standard boolean values
            List<Label> labels = new List<Label>();
            Label trueLabel = new Label();
            trueLabel.Text = Localization.Messages.gf();
            trueLabel.Number = 1;
            labels.Add(trueLabel);
            Label falseLabel = new Label();
            falseLabel.Text = Localization.Messages.gg();
            falseLabel.Number = 0;
            labels.Add(falseLabel);
            // The readonly field fixes only the list reference. The list and its labels can still
            // be changed, which is why GetOptions hands out copies rather than this list.
            BooleanOptions = labels;

            // Mirrors BooleanOptions for the Entry2 model, with the same two message texts, the
            // same order and the same numbers 1 and 0.
            List<ChoiceOption> choices = new List<ChoiceOption>();
            ChoiceOption trueChoice = new ChoiceOption();
            trueChoice.Label(Localization.Messages.gf());
            trueChoice.Value(1);
            choices.Add(trueChoice);
            ChoiceOption falseChoice = new ChoiceOption();
            falseChoice.Label(Localization.Messages.gg());
            falseChoice.Value(0);
            choices.Add(falseChoice);
            ExtendedBooleanOptions = choices;
        }

        //
        // Summary:
        //     Get a copy of the options of the given parameter, or the default
        //     'boolean' options for boolean parameters.
        //
        public static IEnumerable<Label> GetOptions(Segment segment)
        {
            List<Label> options = null;
            // A null segment gives null. A segment with no labels whose kind is not B or b also
            // gives null, because options stays null.
            if (segment == null)
                return null;

            // The segment's own labels take precedence over the boolean defaults, so a segment of
            // kind B that also has labels returns those labels.
            if (segment.Labels != null)
                options = segment.Labels.Items;
            else if (segment.Header.Kind() == DataKind.B || segment.Header.Kind() == DataKind.b)
                options = BooleanOptions;

            // Each option is rebuilt as a new Label holding its Text and Number. A caller that
            // edits the returned list or its items therefore changes neither the segment's labels
            // nor the shared BooleanOptions.
            if (options != null)
                return options.Select(option =>
                {
                    Label copy = new Label();
                    copy.Text = option.Text;
                    copy.Number = option.Number;
                    return copy;
                }).ToList();
            return null;
        }


        //
        // Summary:
        //     Get a copy of the options of the given parameter, or the default
        //     'boolean' options for boolean parameters.
        //
        public static IEnumerable<ChoiceOption> GetOptions(Entry2 entry)
        {
            List<ChoiceOption> options = null;
            // A null entry gives null. Without children the result is null unless the value's
            // DataType is Register2 or Register3, which take ExtendedBooleanOptions.
            if (entry == null)
                return null;

            // Children take precedence over the boolean defaults, as labels do in the Segment
            // overload.
            if (entry.Children() != null)
                options = entry.Children().Items();
            else if (entry.Value().DataType() == RegisterKind.Register2 || entry.Value().DataType() == RegisterKind.Register3)
                options = ExtendedBooleanOptions;

            if (options != null)
                return options.Select(option =>
                {
                    // Each ChoiceOption is rebuilt from its label and value, so the returned list
                    // shares no items with the entry or with ExtendedBooleanOptions.
                    ChoiceOption copy = new ChoiceOption();
                    copy.Label(option.Label());
                    copy.Value(option.Value());
                    return copy;
                }).ToList();
            return null;
        }


        //
        // Summary:
        //     Get a numeric representation of the entire value based on the 
        //     assigned type. The type of the data defines if the number is for example 
        //     the value itself or if its a count number if enumerations are used.
        //
        public static object ReadValue(Segment segment)
        {
            // A null segment gives null. Every other path returns a boxed position, a typed value,
            // text or the raw bytes.
            if (segment == null)
                return null;

            // For kinds B and b the result is a position in BooleanOptions, not the stored bit. A
            // true value gives 0, the entry numbered 1, and false gives 1, the entry numbered 0.
            // ComposeOption turns these positions back into booleans.
            if (segment.Header.Kind() == DataKind.B || segment.Header.Kind() == DataKind.b)
            {
                if (segment.Header.AsBool())
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }

            // With labels the result is the position of the label whose Number equals the stored
            // value. FormatValue and ComposeOption turn that position back into the label's
            // number.
            if (segment.Labels != null)
            {
                PropertyValue value = segment.Header;
                List<Label> options = segment.Labels.Items;
                long number = 0;
                // The read width comes from the label count, not from the stored size. Up to 255
                // labels read one byte, up to 65535 read AsUInt16, and more read AsUInt32. For
                // example, 300 labels read the value as a UInt16.
                if (options.Count() <= 255)
                {
                    number = value.AsByte();
                }
                else if (options.Count() <= 65535)
                {
                    number = value.AsUInt16();
                }
                else
                {
                    number = value.AsUInt32();
                }
                // Position stays 0 when no label number matches, so an unmatched value reads the
                // same as the first label. Example: label numbers 5, 7, 9 with a stored 9 give 2,
                // and a stored 8 gives 0.
                int index = 0;
                int position = 0;

                foreach (Label option in options)
                {
                    if (option.Number == number)
                    {
                        index = position;
                        break;
                    }

                    position++;
                }
                return index;
            }

            if (segment.Header.Bytes() == null)
            {
                // With no bytes, kinds from d through s in DataKind's declaration order are
                // composed from the integer 0 by ParseBuffer, giving that kind's typed zero. If
                // composing gives null, the checks below still run.
                if (segment.Header.Kind() >= DataKind.d && segment.Header.Kind() <= DataKind.s)
                {
                    PropertyValue parsed = ParseBuffer(segment, 0);
                    if (parsed != null)
                    {
                        return parsed.Value();
                    }
                }

                // Kinds from T through U with no bytes return the text from Messages.N() instead
                // of null.
                if (segment.Header.Kind() >= DataKind.T && segment.Header.Kind() <= DataKind.U)
                {
                    return Localization.Messages.N();
                }
            }
            else
            {
                // With bytes present, kinds from C through s return the typed object from
                // Header.Value() directly.
                if (segment.Header.Kind() >= DataKind.C && segment.Header.Kind() <= DataKind.s)
                {
                    return segment.Header.Value();
                }


                // Kinds T and U decode the bytes as text through segment.ReadText, and the flag
                // passed is true only for U.
                if (segment.Header.Kind() == DataKind.T || segment.Header.Kind() == DataKind.U)
                {
                    return segment.ReadText(segment.Header.Bytes(), segment.Header.Kind() == DataKind.U);
                }
            }

            // All remaining cases return the raw byte array, which is null for a kind with no
            // bytes that none of the branches above matched.
            return segment.Header.Bytes();
        }

        //
        // Summary:
        //     Get a numeric representation of the entire value based on the 
        //     assigned type. The type of the data defines if the number is for example 
        //     the value itself or if its a count number if enumerations are used.
        //
        public static object ReadValue(Entry2 entry)
        {
            // A null entry gives null. The branches below mirror the Segment overload over
            // RegisterKind.
            if (entry == null)
                return null;

            // Register2 and Register3 give a position, not the bit. True gives 0 and false gives
            // 1, matching the order of ExtendedBooleanOptions.
            if (entry.Value().DataType() == RegisterKind.Register2 || entry.Value().DataType() == RegisterKind.Register3)
            {
                if (entry.Value().AsBool())
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }

            if (entry.Children() != null)
            {
                DataValue value = entry.Value();
                List<ChoiceOption> options = entry.Children().Items();
                long number = 0;
                // The child count picks the read width as in the Segment overload: one byte for up
                // to 255 children, two for up to 65535, four beyond that.
                if (options.Count() <= 255)
                {
                    number = value.AsByte();
                }
                else if (options.Count() <= 65535)
                {
                    number = value.AsUInt16();
                }
                else
                {
                    number = value.AsUInt32();
                }
                // Position stays 0 when no child's value matches, so an unmatched value reads like
                // the first child.
                int index = 0;
                int position = 0;

                foreach (ChoiceOption option in options)
                {
                    if (option.Value() == number)
                    {
                        index = position;
                        break;
                    }

                    position++;
                }
                return index;
            }

            if (entry.Value().Bytes() == null)
            {
                // Without bytes, Register7 through Register35 get the typed zero composed from 0
                // by ParseBuffer, returned through ToTypedValue.
                if (entry.Value().DataType() >= RegisterKind.Register7 && entry.Value().DataType() <= RegisterKind.Register35)
                {
                    DataValue parsed = ParseBuffer(entry, 0);
                    if (parsed != null)
                    {
                        return parsed.ToTypedValue();
                    }
                }

                if (entry.Value().DataType() >= RegisterKind.Register36 && entry.Value().DataType() <= RegisterKind.Register38)
                {
                    // Register36 through Register38 without bytes return Messages.N().
                    return Localization.Messages.N();
                }
            }
            else
            {
                // With bytes, Register4 through Register35 return ToTypedValue from the stored
                // value directly.
                if (entry.Value().DataType() >= RegisterKind.Register4 && entry.Value().DataType() <= RegisterKind.Register35)
                {
                    return entry.Value().ToTypedValue();
                }


                if (entry.Value().DataType() == RegisterKind.Register36 || entry.Value().DataType() == RegisterKind.Register38)
                {
                    // Register36 and Register38 decode through entry.DecodeString, and the flag
                    // passed is true only for Register38.
                    return entry.DecodeString(entry.Value().Bytes(), entry.Value().DataType() == RegisterKind.Register38);
                }
            }

            // Anything not matched above returns the raw bytes, which may be null.
            return entry.Value().Bytes();
        }


        //
        // Summary:
        //     Current culture format of numbers is used when converted to string representation 
        //     if smart number conversion is enabled, otherwise the default format is used.
        //
        private static string FormatNumber(object number)
        {
            // EnableSmartNumberToStringConversion chooses between two format strings,
            // Messages.UI() when set and Messages.ix() otherwise. The number is always passed as
            // argument 0 of String.Format.
            if (EcEniEngineDefaults.EnableSmartNumberToStringConversion)
                return String.Format(Localization.Messages.UI(), number);
            return String.Format(Localization.Messages.ix(), number);
        }


        //
        // Summary:
        //     Get the string representation of the entire value based on 
        //     the assigned type. The data will be formatted accordingly.
        //
        public static string FormatValue(Segment segment)
        {
            // A missing segment, header or byte buffer yields a message instead of null. Which
            // message depends on the smart conversion flag.
            if (segment == null || segment.Header == null || segment.Header.Bytes() == null)
            {
                if (!EcEniEngineDefaults.EnableSmartNumberToStringConversion)
                    return Localization.Messages.N();
                return Localization.Messages.dO();
            }

            if (segment.Labels != null)
            {
                // With labels, ReadValue gives a position, and the label at that position supplies
                // the number shown. The result is the label's number, not its text. Example:
                // numbers 5, 7, 9 with a stored 7 give position 1 and the text "7".
                int index = (int)ReadValue(segment);
                // With an empty label list ReadValue still returns 0. This check catches that case
                // and returns Messages.NA().
                if (index >= segment.Labels.Items.Count)
                {
                    return Localization.Messages.NA();
                }

                int number = segment.Labels.Items[index].Number;
                return number.ToString();
            }

            // The signed kinds are widened by their size before formatting. J reads as sbyte, j as
            // short, K and k as int, and L, l, M and m as long. Each result goes through
            // FormatNumber, so the culture flag applies.
            if (segment.Header.Kind() == DataKind.J || segment.Header.Kind() == DataKind.j || segment.Header.Kind() == DataKind.K || segment.Header.Kind() == DataKind.k || segment.Header.Kind() == DataKind.L || segment.Header.Kind() == DataKind.l || segment.Header.Kind() == DataKind.M || segment.Header.Kind() == DataKind.m)
            {
                if (segment.Header.Kind() == DataKind.J)
                {
                    return FormatNumber(segment.Header.AsSByte());
                }

                if (segment.Header.Kind() == DataKind.j)
                {
                    return FormatNumber(segment.Header.AsInt16());
                }

                if (segment.Header.Kind() == DataKind.K || segment.Header.Kind() == DataKind.k)
                {
                    return FormatNumber(segment.Header.AsInt32());
                }

                if (segment.Header.Kind() == DataKind.L || segment.Header.Kind() == DataKind.l || segment.Header.Kind() == DataKind.M || segment.Header.Kind() == DataKind.m)
                {
                    return FormatNumber(segment.Header.AsInt64());
                }

                return FormatNumber(Int64.Parse(segment.Header.ToString()));
            }

            // These kinds are formatted by parsing Header.ToString() as UInt64, so that text must
            // be plain decimal digits or UInt64.Parse throws. This list is tested first, so any of
            // these kinds that also lies in the later C through H range is handled here.
            if (segment.Header.Kind() == DataKind.N || segment.Header.Kind() == DataKind.n || segment.Header.Kind() == DataKind.O || segment.Header.Kind() == DataKind.o || segment.Header.Kind() == DataKind.P || segment.Header.Kind() == DataKind.p || segment.Header.Kind() == DataKind.Q || segment.Header.Kind() == DataKind.r || segment.Header.Kind() == DataKind.C || segment.Header.Kind() == DataKind.c || segment.Header.Kind() == DataKind.D || segment.Header.Kind() == DataKind.h || segment.Header.Kind() == DataKind.I || segment.Header.Kind() == DataKind.i || segment.Header.Kind() == DataKind.q || segment.Header.Kind() == DataKind.R)
            {
                return FormatNumber(UInt64.Parse(segment.Header.ToString()));
            }

            if (segment.Header.Kind() == DataKind.S || segment.Header.Kind() == DataKind.s)
            {
                // For floating kinds S and s, NaN is shown as Messages.Ui() only when smart
                // conversion is on. Otherwise, and for every other value, the header's own
                // ToString is returned without FormatNumber.
                if (EcEniEngineDefaults.EnableSmartNumberToStringConversion)
                {
                    if (segment.Header.Kind() == DataKind.S && float.IsNaN(segment.Header.AsSingle()))
                    {
                        return Localization.Messages.Ui();
                    }
                    if (segment.Header.Kind() == DataKind.s && double.IsNaN(segment.Header.AsDouble()))
                    {
                        return Localization.Messages.Ui();
                    }
                }
                return segment.Header.ToString();
            }
            else if (segment.Header.Kind() == DataKind.T || segment.Header.Kind() == DataKind.U)
            {
                // Kinds T and U decode through ReadText, as in ReadValue, with the flag true for
                // U.
                return segment.ReadText(segment.Header.Bytes(), segment.Header.Kind() == DataKind.U);
            }
            else if (segment.Header.Kind() >= DataKind.C && segment.Header.Kind() <= DataKind.H)
            {
                // Kinds in the C through H range not handled above show their AsByte value through
                // FormatNumber.
                return FormatNumber(segment.Header.AsByte());
            }
            else if (segment.Header.Kind() == DataKind.t || segment.Header.Kind() == DataKind.u || segment.Header.Kind() == DataKind.V || segment.Header.Kind() == DataKind.v || segment.Header.Kind() == DataKind.W)
            {
                // For byte-array kinds, each byte is formatted with the format string from
                // Messages.UJ() and followed by Messages.BV(). Trim then removes leading and
                // trailing whitespace from the joined text.
                byte[] bytes = segment.Header.Bytes();
                string text = Localization.Messages.N();
                foreach (byte item in bytes)
                {
                    text += item.ToString(Localization.Messages.UJ());
                    text += Localization.Messages.BV();
                }

                return text.Trim();
            }

            // Kinds not matched above fall back to the header's own text.
            return segment.Header.ToString();
        }


        //
        // Summary:
        //     Get the string representation of the entire value based on 
        //     the assigned type. The data will be formatted accordingly.
        //
        public static string FormatValue(Entry2 entry)
        {
            // A missing entry, value or byte buffer gives Messages.dO(). Unlike the Segment
            // overload, this message does not depend on the smart conversion flag.
            if (entry == null || entry.Value() == null || entry.Value().Bytes() == null)
            {
                return Localization.Messages.dO();
            }

            if (entry.Children() != null)
            {
                // With children, the position from ReadValue picks the child whose value is shown.
                // A position beyond the list, which happens with no children items, gives
                // Messages.NA().
                int index = (int)ReadValue(entry);
                if (index >= entry.Children().Items().Count)
                {
                    return Localization.Messages.NA();
                }

                int number = entry.Children().Items()[index].Value();
                return number.ToString();
            }

            // Signed register kinds are read at their width: Register18 as sbyte, Register19 as
            // short, Register20 and Register21 as int, Register22 through Register25 as long. The
            // same number is passed as both argument 0 and argument 1 of the Messages.Uj() format.
            if (entry.Value().DataType() == RegisterKind.Register18 || entry.Value().DataType() == RegisterKind.Register19 || entry.Value().DataType() == RegisterKind.Register20 || entry.Value().DataType() == RegisterKind.Register21 || entry.Value().DataType() == RegisterKind.Register22 || entry.Value().DataType() == RegisterKind.Register23 || entry.Value().DataType() == RegisterKind.Register24 || entry.Value().DataType() == RegisterKind.Register25)
            {
                if (entry.Value().DataType() == RegisterKind.Register18)
                {
                    return string.Format(Localization.Messages.Uj(), entry.Value().AsSByte(), entry.Value().AsSByte());
                }
                else if (entry.Value().DataType() == RegisterKind.Register19)
                {
                    return string.Format(Localization.Messages.Uj(), entry.Value().AsInt16(), entry.Value().AsInt16());
                }
                else if (entry.Value().DataType() == RegisterKind.Register20 || entry.Value().DataType() == RegisterKind.Register21)
                {
                    return string.Format(Localization.Messages.Uj(), entry.Value().AsInt32(), entry.Value().AsInt32());
                }
                else if (entry.Value().DataType() == RegisterKind.Register22 || entry.Value().DataType() == RegisterKind.Register23 || entry.Value().DataType() == RegisterKind.Register24 || entry.Value().DataType() == RegisterKind.Register25)
                {
                    return string.Format(Localization.Messages.Uj(), entry.Value().AsInt64(), entry.Value().AsInt64());
                }

                var text = entry.Value().ToString();
                var number = Int64.Parse(text);
                return string.Format(Localization.Messages.Uj(), text, number);
            }

            // For these unsigned kinds, the value's text goes in as argument 0 and its
            // UInt64.Parse result as argument 1 of Messages.Uj(). Text that is not plain decimal
            // digits makes UInt64.Parse throw.
            if (entry.Value().DataType() == RegisterKind.Register26 || entry.Value().DataType() == RegisterKind.Register27 || entry.Value().DataType() == RegisterKind.Register28 || entry.Value().DataType() == RegisterKind.Register29 || entry.Value().DataType() == RegisterKind.Register30 || entry.Value().DataType() == RegisterKind.Register31 || entry.Value().DataType() == RegisterKind.Register32 || entry.Value().DataType() == RegisterKind.Register33 || entry.Value().DataType() == RegisterKind.Register4 || entry.Value().DataType() == RegisterKind.Register5 || entry.Value().DataType() == RegisterKind.Register6 || entry.Value().DataType() == RegisterKind.Register15 || entry.Value().DataType() == RegisterKind.Register16 || entry.Value().DataType() == RegisterKind.Register17)
            {
                var text = entry.Value().ToString();
                var number = UInt64.Parse(text);
                return string.Format(Localization.Messages.Uj(), text, number);
            }
            else if (entry.Value().DataType() == RegisterKind.Register36 || entry.Value().DataType() == RegisterKind.Register38)
            {
                // Register36 and Register38 decode as text, with the flag true for Register38.
                return entry.DecodeString(entry.Value().Bytes(), entry.Value().DataType() == RegisterKind.Register38);
            }
            else if (entry.Value().DataType() >= RegisterKind.Register4 && entry.Value().DataType() <= RegisterKind.Register14)
            {
                // Kinds from Register4 through Register14 not handled above pass their AsByte
                // value as both arguments of Messages.Uj().
                byte number = entry.Value().AsByte();
                return string.Format(Localization.Messages.Uj(), number, number);
            }
            else if (entry.Value().DataType() == RegisterKind.Register37 || entry.Value().DataType() == RegisterKind.Register39 || entry.Value().DataType() == RegisterKind.Register40 || entry.Value().DataType() == RegisterKind.Register41 || entry.Value().DataType() == RegisterKind.Register42)
            {
                // Byte-array register kinds list each byte in the Messages.UJ() format, each
                // followed by Messages.BV(), and the joined text is trimmed.
                byte[] bytes = entry.Value().Bytes();
                string text = Localization.Messages.N();
                foreach (byte item in bytes)
                {
                    text += item.ToString(Localization.Messages.UJ());
                    text += Localization.Messages.BV();
                }
                return text.Trim();
            }
            else if (entry.Value().ToString().StartsWith(Localization.Messages.UK()))
            {
                byte[] bytes = entry.Value().Bytes();
                string text = Localization.Messages.N();
                foreach (byte item in bytes)
                {
                    text += item.ToString(Localization.Messages.UJ());
                    text += Localization.Messages.BV();
                }
                return text.Trim();
            }

            // Everything else is shown as the value's own text.
            return entry.Value().ToString();
        }


        //
        // Summary:
        //     Get the text of the option with the given number, or the number itself.
        //
        private static string FindOptionText(int number, IEnumerable<Label> options)
        {
            // Returns the text of the first option whose number matches, so later options with the
            // same number are never reached. With no match the number comes back as decimal text:
            // 3 against numbers 0 and 1 gives "3".
            foreach (Label option in options)
            {
                if (option.Number == number)
                    return option.Text;
            }

            return number.ToString();
        }

        //
        // Summary:
        //     Get the text of the option with the given number, or the number itself.
        //
        private static string FindOptionText(int number, IEnumerable<ChoiceOption> options)
        {
            // Same lookup for choice options: the first matching value wins, and with no match the
            // number itself is returned as text.
            foreach (ChoiceOption option in options)
            {
                if (option.Value() == number)
                    return option.Label();
            }

            return number.ToString();
        }


        /// <summary>
        /// Renders a composed value, such as one from ParseBuffer, and reads its data from value
        /// rather than from segment.Header. The segment's kind and labels still pick the format:
        /// booleans and labels as option text, byte-array kinds as hex, everything else as
        /// value.ToString().
        /// </summary>
        public static string FormatBuffer(Segment segment, PropertyValue value)
        {
            // When InternalError.Assert returns true the call ends with null. The same guard form
            // is used throughout the class.
            if (EcResources.Logger.InternalError.Assert(value != null, Localization.Messages.Uk()))
                return null;
            if (segment == null)
            {
                return null;
            }

            if (segment.Header.Kind() == DataKind.B || segment.Header.Kind() == DataKind.b)
            {
                // True maps to number 1 and so to the first BooleanOptions text, false to number 0
                // and the second.
                return FindOptionText(value.AsBool() ? 1 : 0, BooleanOptions);
            }

            if (segment.Labels != null)
            {
                List<Label> options = segment.Labels.Items;
                long number = 0;
                // The width rule matches ReadValue: the label count, not the size of value,
                // chooses the read. A number that matches no label is shown as its decimal text.
                if (options.Count() <= 255)
                {
                    number = value.AsByte();
                }
                else if (options.Count() <= 65535)
                {
                    number = value.AsUInt16();
                }
                else
                {
                    number = value.AsUInt32();
                }
                return FindOptionText((int)number, options);
            }

            if (segment.Header.Kind() == DataKind.t || segment.Header.Kind() == DataKind.u || segment.Header.Kind() == DataKind.V || segment.Header.Kind() == DataKind.v || segment.Header.Kind() == DataKind.W)
            {
                // Byte-array kinds render through ToHexString, not the per-byte format that
                // FormatValue uses.
                return ToHexString(value.Bytes());
            }

            return value.ToString();
        }


        /// <summary>
        /// Mirrors the Segment overload for DataValue. Boolean kinds look up BooleanOptions, whose
        /// texts and numbers are the same as those in ExtendedBooleanOptions, since both are built
        /// from the same two messages.
        /// </summary>
        public static string FormatBuffer(Entry2 entry, DataValue value)
        {
            if (EcResources.Logger.InternalError.Assert(value != null, Localization.Messages.UL()))
                return null;
            if (entry == null)
            {
                return null;
            }

            if (entry.Value().DataType() == RegisterKind.Register2 || entry.Value().DataType() == RegisterKind.Register3)
            {
                return FindOptionText(value.AsBool() ? 1 : 0, BooleanOptions);
            }

            if (entry.Children() != null)
            {
                List<ChoiceOption> options = entry.Children().Items();
                long number = 0;
                if (options.Count() <= 255)
                {
                    number = value.AsByte();
                }
                else if (options.Count() <= 65535)
                {
                    number = value.AsUInt16();
                }
                else
                {
                    number = value.AsUInt32();
                }
                return FindOptionText((int)number, options);
            }

            if (entry.Value().DataType() == RegisterKind.Register37 || entry.Value().DataType() == RegisterKind.Register39 || entry.Value().DataType() == RegisterKind.Register40 || entry.Value().DataType() == RegisterKind.Register41 || entry.Value().DataType() == RegisterKind.Register42)
            {
                return ToHexString(value.Bytes());
            }

            return value.ToString();
        }


        //
        // Summary:
        //     Get the type name of the value based on the assigned type.
        //
        public static string GetTypeName(Segment segment)
        {
            // A null segment gives Messages.N(). Any segment with labels gives Messages.es(),
            // whatever its header kind.
            if (segment == null)
                return Localization.Messages.N();
            if (segment.Labels != null)
                return Localization.Messages.es();

            if (segment.Header != null)
            {
                // Alignment is treated as a bit count and divided by 8 to give a byte length. For
                // example, Alignment 64 passes 8 for kinds T, t and V.
                if (segment.Header.Kind() == DataKind.T || segment.Header.Kind() == DataKind.t || segment.Header.Kind() == DataKind.V)
                    return DataKindExtensions.ToDisplayString(segment.Header.Kind(), (int)segment.Alignment / 8);
                // U and u pass half the byte count, so Alignment 64 passes 4.
                if (segment.Header.Kind() == DataKind.U || segment.Header.Kind() == DataKind.u)
                    return DataKindExtensions.ToDisplayString(segment.Header.Kind(), ((int)segment.Alignment / 8) / 2); // due to format of the output
                // v and W pass a quarter of the byte count, so Alignment 64 passes 2.
                if (segment.Header.Kind() == DataKind.v || segment.Header.Kind() == DataKind.W)
                    return DataKindExtensions.ToDisplayString(segment.Header.Kind(), ((int)segment.Alignment / 8) / 4); // due to format of the output
            }
            // Supports usage w/o direct assignments of the value.
            if (segment.Header == null)
                return Localization.Messages.N();
            // All other kinds pass 0 as the length.
            return DataKindExtensions.ToDisplayString(segment.Header.Kind(), 0);
        }


        /// <summary>
        /// Builds a new PropertyValue of the segment's kind from input and does not change the
        /// segment. Each kind group converts input with the matching Convert method and stores it
        /// at a fixed byte width. Convert throws FormatException or OverflowException on text that
        /// is no number or on out-of-range input, and ParseBuffer catches both. Returns null when
        /// no branch sets succeeded, including kinds this method does not handle.
        /// </summary>
        private static PropertyValue ComposeNumber(Segment segment, object input)
        {
            //
            // Compose depending on type
            //

            PropertyValue created = new PropertyValue();
            created.SetKind(segment.Header.Kind());

            PropertyValue result = created;
            bool succeeded = false;

            // These range tests depend on DataKind's declaration order. The width is fixed per
            // kind inside each branch: C stores one byte, c two and D four.
            if (segment.Header.Kind() >= DataKind.C && segment.Header.Kind() <= DataKind.D)
            {
                if (segment.Header.Kind() == DataKind.C)
                {
                    succeeded = result.TrySetUInt32(Convert.ToByte(input), 1);
                }

                if (segment.Header.Kind() == DataKind.c)
                {
                    succeeded = result.TrySetUInt32(Convert.ToUInt16(input), 2);
                }

                if (segment.Header.Kind() == DataKind.D)
                {
                    succeeded = result.TrySetUInt32(Convert.ToUInt32(input), 4);
                }
            }

            // In this unsigned group, N stores one byte, n two, O and o four, and the six listed
            // in the last test store eight through TrySetUInt64.
            if (segment.Header.Kind() >= DataKind.N && segment.Header.Kind() <= DataKind.r)
            {
                if (segment.Header.Kind() == DataKind.N)
                {
                    succeeded = result.TrySetUInt32(Convert.ToByte(input), 1);
                }

                if (segment.Header.Kind() == DataKind.n)
                {
                    succeeded = result.TrySetUInt32(Convert.ToUInt16(input), 2);
                }

                if (segment.Header.Kind() == DataKind.O || segment.Header.Kind() == DataKind.o)
                {
                    succeeded = result.TrySetUInt32(Convert.ToUInt32(input), 4);
                }

                if (segment.Header.Kind() == DataKind.P || segment.Header.Kind() == DataKind.p || segment.Header.Kind() == DataKind.Q || segment.Header.Kind() == DataKind.r || segment.Header.Kind() == DataKind.q || segment.Header.Kind() == DataKind.R)
                {
                    succeeded = result.TrySetUInt64(Convert.ToUInt64(input), 8);
                }
            }

            if (segment.Header.Kind() >= DataKind.h && segment.Header.Kind() <= DataKind.i)
            {
                if (segment.Header.Kind() == DataKind.h)
                {
                    succeeded = result.TrySetUInt32(Convert.ToByte(input), 1);
                }

                if (segment.Header.Kind() == DataKind.I)
                {
                    succeeded = result.TrySetUInt32(Convert.ToUInt16(input), 2);
                }

                if (segment.Header.Kind() == DataKind.i)
                {
                    succeeded = result.TrySetUInt32(Convert.ToUInt32(input), 4);
                }
            }

            // Signed kinds use the signed Convert methods, so -1 is accepted for J while 200 makes
            // Convert.ToSByte throw OverflowException.
            if (segment.Header.Kind() >= DataKind.J && segment.Header.Kind() <= DataKind.m)
            {
                if (segment.Header.Kind() == DataKind.J)
                {
                    succeeded = result.TrySetInt32(Convert.ToSByte(input), 1);
                }

                if (segment.Header.Kind() == DataKind.j)
                {
                    succeeded = result.TrySetInt32(Convert.ToInt16(input), 2);
                }

                if (segment.Header.Kind() == DataKind.K || segment.Header.Kind() == DataKind.k)
                {
                    succeeded = result.TrySetInt32(Convert.ToInt32(input), 4);
                }

                if (segment.Header.Kind() == DataKind.L || segment.Header.Kind() == DataKind.l || segment.Header.Kind() == DataKind.M || segment.Header.Kind() == DataKind.m)
                {
                    succeeded = result.TrySetInt64(Convert.ToInt64(input), 8);
                }
            }

            if (segment.Header.Kind() >= DataKind.S && segment.Header.Kind() <= DataKind.s)
            {
                if (segment.Header.Kind() == DataKind.S)
                {
                    // A boxed float is stored as-is. Any other input goes through its ToString
                    // text and float.TryParse, which uses the current culture. A parse failure
                    // leaves succeeded false, so null comes back without an exception.
                    if (input is float)
                    {
                        result.SetSingle((float)input);
                        succeeded = true;
                    }
                    else
                    {
                        float single;
                        if (float.TryParse(input.ToString(), out single))
                        {
                            result.SetSingle(single);
                            succeeded = true;
                        }
                    }
                }

                if (segment.Header.Kind() == DataKind.s)
                {
                    // Kind s follows the same rule with double and double.TryParse.
                    if (input is double)
                    {
                        result.SetDouble((double)input);
                        succeeded = true;
                    }
                    else
                    {
                        double number;
                        if (double.TryParse(input.ToString(), out number))
                        {
                            result.SetDouble(number);
                            succeeded = true;
                        }
                    }
                }
            }

            if (segment.Header.Kind() >= DataKind.d && segment.Header.Kind() <= DataKind.H)
            {
                // Convert.ToByte throws OverflowException for values below 0 or above 255, before
                // any width check runs.
                byte byteValue = Convert.ToByte(input);
                bool valueBitFits = false;

                // Each of kinds d through H accepts only values that fit its bit width: d up to 1,
                // E up to 3, e up to 7, F up to 15, f up to 31, G up to 63, g up to 127, H up to
                // 255. For example, 16 with kind F fails the check and the method returns null.
                if (segment.Header.Kind() == DataKind.d && byteValue <= 1)
                {
                    valueBitFits = true;
                }
                if (segment.Header.Kind() == DataKind.E && byteValue <= 3)
                {
                    valueBitFits = true;
                }
                if (segment.Header.Kind() == DataKind.e && byteValue <= 7)
                {
                    valueBitFits = true;
                }
                if (segment.Header.Kind() == DataKind.F && byteValue <= 0xF)
                {
                    valueBitFits = true;
                }
                if (segment.Header.Kind() == DataKind.f && byteValue <= 0x1F)
                {
                    valueBitFits = true;
                }
                if (segment.Header.Kind() == DataKind.G && byteValue <= 0x3F)
                {
                    valueBitFits = true;
                }
                if (segment.Header.Kind() == DataKind.g && byteValue <= 0x7F)
                {
                    valueBitFits = true;
                }
                if (segment.Header.Kind() == DataKind.H && byteValue <= 0xFF)
                {
                    valueBitFits = true;
                }

                if (valueBitFits)
                {
                    succeeded = result.TrySetUInt32(byteValue, 1);
                }
            }

            // Return value if not failed only!
            if (!succeeded)
            {
                return null;
            }

            return result;
        }


        /// <summary>
        /// Follows the same scheme as the Segment overload over RegisterKind ranges. Register4 to 6
        /// and Register15 to 17 store 1, 2 or 4 unsigned bytes, Register26 to 33 up to 8 unsigned
        /// bytes, Register18 to 25 signed values, Register34 and 35 floating values, and Register7
        /// to 14 one byte limited to a bit width. Convert exceptions reach ParseBuffer, which turns
        /// them into null.
        /// </summary>
        private static DataValue ComposeNumber(Entry2 entry, object input)
        {
            //
            // Compose depending on type
            //

            DataValue created = new DataValue();
            created.DataType(entry.Value().DataType());

            DataValue result = created;
            bool succeeded = false;

            if (entry.Value().DataType() >= RegisterKind.Register4 && entry.Value().DataType() <= RegisterKind.Register6)
            {
                if (entry.Value().DataType() == RegisterKind.Register4)
                {
                    succeeded = result.SetUInt32Bits(Convert.ToByte(input), 1);
                }

                if (entry.Value().DataType() == RegisterKind.Register5)
                {
                    succeeded = result.SetUInt32Bits(Convert.ToUInt16(input), 2);
                }

                if (entry.Value().DataType() == RegisterKind.Register6)
                {
                    succeeded = result.SetUInt32Bits(Convert.ToUInt32(input), 4);
                }
            }

            if (entry.Value().DataType() >= RegisterKind.Register26 && entry.Value().DataType() <= RegisterKind.Register33)
            {
                if (entry.Value().DataType() == RegisterKind.Register26)
                {
                    succeeded = result.SetUInt32Bits(Convert.ToByte(input), 1);
                }

                if (entry.Value().DataType() == RegisterKind.Register27)
                {
                    succeeded = result.SetUInt32Bits(Convert.ToUInt16(input), 2);
                }

                if (entry.Value().DataType() == RegisterKind.Register28 || entry.Value().DataType() == RegisterKind.Register29)
                {
                    succeeded = result.SetUInt32Bits(Convert.ToUInt32(input), 4);
                }

                if (entry.Value().DataType() == RegisterKind.Register30 || entry.Value().DataType() == RegisterKind.Register31 || entry.Value().DataType() == RegisterKind.Register32 || entry.Value().DataType() == RegisterKind.Register33)
                {
                    succeeded = result.SetUInt64Bits(Convert.ToUInt64(input), 8);
                }
            }

            if (entry.Value().DataType() >= RegisterKind.Register15 && entry.Value().DataType() <= RegisterKind.Register17)
            {
                if (entry.Value().DataType() == RegisterKind.Register15)
                {
                    succeeded = result.SetUInt32Bits(Convert.ToByte(input), 1);
                }

                if (entry.Value().DataType() == RegisterKind.Register16)
                {
                    succeeded = result.SetUInt32Bits(Convert.ToUInt16(input), 2);
                }

                if (entry.Value().DataType() == RegisterKind.Register17)
                {
                    succeeded = result.SetUInt32Bits(Convert.ToUInt32(input), 4);
                }
            }

            // Register18 stores one signed byte, Register19 two, Register20 and 21 four, and
            // Register22 through 25 eight. Out-of-range input throws in the Convert call.
            if (entry.Value().DataType() >= RegisterKind.Register18 && entry.Value().DataType() <= RegisterKind.Register25)
            {
                if (entry.Value().DataType() == RegisterKind.Register18)
                {
                    succeeded = result.SetInt32Bits(Convert.ToSByte(input), 1);
                }

                if (entry.Value().DataType() == RegisterKind.Register19)
                {
                    succeeded = result.SetInt32Bits(Convert.ToInt16(input), 2);
                }

                if (entry.Value().DataType() == RegisterKind.Register20 || entry.Value().DataType() == RegisterKind.Register21)
                {
                    succeeded = result.SetInt32Bits(Convert.ToInt32(input), 4);
                }

                if (entry.Value().DataType() == RegisterKind.Register22 || entry.Value().DataType() == RegisterKind.Register23 || entry.Value().DataType() == RegisterKind.Register24 || entry.Value().DataType() == RegisterKind.Register25)
                {
                    succeeded = result.SetInt64Bits(Convert.ToInt64(input), 8);
                }
            }

            if (entry.Value().DataType() >= RegisterKind.Register34 && entry.Value().DataType() <= RegisterKind.Register35)
            {
                if (entry.Value().DataType() == RegisterKind.Register34)
                {
                    // Register34 takes a boxed float as-is and Register35 a boxed double. Other
                    // inputs are parsed from their text with TryParse and give null on failure.
                    if (input is float)
                    {
                        result.AsFloat((float)input);
                        succeeded = true;
                    }
                    else
                    {
                        float single;
                        if (float.TryParse(input.ToString(), out single))
                        {
                            result.AsFloat(single);
                            succeeded = true;
                        }
                    }
                }

                if (entry.Value().DataType() == RegisterKind.Register35)
                {
                    if (input is double)
                    {
                        result.AsDouble((double)input);
                        succeeded = true;
                    }
                    else
                    {
                        double number;
                        if (double.TryParse(input.ToString(), out number))
                        {
                            result.AsDouble(number);
                            succeeded = true;
                        }
                    }
                }
            }

            if (entry.Value().DataType() >= RegisterKind.Register7 && entry.Value().DataType() <= RegisterKind.Register14)
            {
                // Uses the same bit-width limits as the Segment overload, from Register7 up to 1
                // through Register14 up to 255. A value that does not fit leaves succeeded false.
                byte byteValue = Convert.ToByte(input);
                bool valueBitFits = false;

                if (entry.Value().DataType() == RegisterKind.Register7 && byteValue <= 1)
                {
                    valueBitFits = true;
                }
                if (entry.Value().DataType() == RegisterKind.Register8 && byteValue <= 3)
                {
                    valueBitFits = true;
                }
                if (entry.Value().DataType() == RegisterKind.Register9 && byteValue <= 7)
                {
                    valueBitFits = true;
                }
                if (entry.Value().DataType() == RegisterKind.Register10 && byteValue <= 0xF)
                {
                    valueBitFits = true;
                }
                if (entry.Value().DataType() == RegisterKind.Register11 && byteValue <= 0x1F)
                {
                    valueBitFits = true;
                }
                if (entry.Value().DataType() == RegisterKind.Register12 && byteValue <= 0x3F)
                {
                    valueBitFits = true;
                }
                if (entry.Value().DataType() == RegisterKind.Register13 && byteValue <= 0x7F)
                {
                    valueBitFits = true;
                }
                if (entry.Value().DataType() == RegisterKind.Register14 && byteValue <= 0xFF)
                {
                    valueBitFits = true;
                }

                if (valueBitFits)
                {
                    succeeded = result.SetUInt32Bits(byteValue, 1);
                }
            }

            // Return value if not failed only!
            if (!succeeded)
            {
                return null;
            }

            return result;
        }


        /// <summary>
        /// Builds a new PropertyValue for the string kinds T and U and for the byte-array kinds.
        /// Any other kind leaves succeeded false and returns null. For T and U the input must be a
        /// string, because the cast throws for any other type.
        /// </summary>
        private static PropertyValue ComposeText(Segment segment, object input)
        {
            //
            // Compose depending on type
            //

            PropertyValue created = new PropertyValue();
            created.SetKind(segment.Header.Kind());

            PropertyValue result = created;
            bool succeeded = false;

            // Set string representation
            if (segment.Header.Kind() == DataKind.T)
            {
                result.SetAsciiString((string)input);
                // An empty ASCII result is replaced by the text from Messages.Ul(), so kind T
                // never stores a zero-length string from here. Kind U has no such replacement.
                if (result.AsAsciiString().Length == 0)
                    result.SetAsciiString(Localization.Messages.Ul());
                succeeded = true;
            }

            // Set string representation unicode
            if (segment.Header.Kind() == DataKind.U)
            {
                result.SetUnicodeString((string)input);
                succeeded = true;
            }

            // Byte arrays
            if (segment.Header.Kind() == DataKind.t || segment.Header.Kind() == DataKind.u || segment.Header.Kind() == DataKind.V || segment.Header.Kind() == DataKind.v || segment.Header.Kind() == DataKind.W)
            {
                // The buffer size comes from Alignment in bits, so Alignment 32 gives four bytes,
                // and positions not filled stay 0. Example: "0A FF" with Alignment 32 gives 0A FF
                // 00 00.
                byte[] bytes = new byte[segment.Alignment / 8];

                bool failed = false;
                string text = Localization.Messages.N();
                uint position = 0;

                // A byte[] input is first turned into text by ToHexString and then parsed below
                // like string input. Input of any other type leaves text as Messages.N().
                if (input is byte[])
                {
                    text = ToHexString(input as byte[]);
                }
                if (input is string)
                {
                    text = input as string;
                }

                // The trimmed text is split on single spaces, and the empty tokens that repeated
                // spaces produce are skipped.
                foreach (string token in text.Trim().Split(' '))
                {
                    if (token.Length > 0)
                    {
                        int number;
                        try
                        {
                            // Each token is read as base 16. Only FormatException is caught here,
                            // and it marks the whole input as failed.
                            number = Convert.ToInt32(token, 16);
                        }
                        catch (System.FormatException)
                        {
                            failed = true;
                            break;
                        }

                        // Rejects values outside a byte and any token beyond the buffer size, so
                        // five tokens for a four-byte buffer fail. The negative test matters
                        // because Convert.ToInt32 in base 16 reads an eight-digit token such as
                        // FFFFFFFF as -1.
                        if (number < 0 || number > 255 || position >= bytes.Length)
                        {
                            failed = true;
                            break;
                        }
                        bytes[position] = byte.Parse(number.ToString());
                        position++;
                    }
                }

                // On any failure nothing is stored and null is returned, so a partly filled buffer
                // never leaves this method.
                if (!failed)
                {
                    result.SetBytes(bytes);
                    succeeded = true;
                }
            }

            // Return value if not failed only!
            if (!succeeded)
            {
                return null;
            }

            return result;
        }


        /// <summary>
        /// Mirrors the Segment overload for DataValue. An empty ASCII value is replaced by
        /// Messages.Ul() as it is for kind T.
        /// </summary>
        private static DataValue ComposeText(Entry2 entry, object input)
        {
            //
            // Compose depending on type
            //

            DataValue created = new DataValue();
            created.DataType(entry.Value().DataType());

            DataValue result = created;
            bool succeeded = false;

            // Set string representation
            if (entry.Value().DataType() == RegisterKind.Register36)
            {
                result.AsAscii((string)input);
                if (result.AsAscii().Length == 0)
                    result.AsAscii(Localization.Messages.Ul());
                succeeded = true;
            }

            // Set string representation unicode
            if (entry.Value().DataType() == RegisterKind.Register38)
            {
                result.AsUnicode((string)input);
                succeeded = true;
            }

            // Byte arrays
            if (entry.Value().DataType() == RegisterKind.Register37 || entry.Value().DataType() == RegisterKind.Register39 || entry.Value().DataType() == RegisterKind.Register40 || entry.Value().DataType() == RegisterKind.Register41 || entry.Value().DataType() == RegisterKind.Register42)
            {
                // The byte-array size comes from entry.Access() divided by 8 instead of Alignment.
                // For example, an Access of 16 gives a two-byte buffer, and a third token fails.
                byte[] bytes = new byte[entry.Access() / 8];

                bool failed = false;
                string text = Localization.Messages.N();
                uint position = 0;

                if (input is byte[])
                {
                    text = ToHexString(input as byte[]);
                }
                if (input is string)
                {
                    text = input as string;
                }

                foreach (string token in text.Trim().Split(' '))
                {
                    if (token.Length > 0)
                    {
                        int number;
                        try
                        {
                            number = Convert.ToInt32(token, 16);
                        }
                        catch (System.FormatException)
                        {
                            failed = true;
                            break;
                        }

                        if (number < 0 || number > 255 || position >= bytes.Length)
                        {
                            failed = true;
                            break;
                        }
                        bytes[position] = byte.Parse(number.ToString());
                        position++;
                    }
                }

                if (!failed)
                {
                    result.Bytes(bytes);
                    succeeded = true;
                }
            }

            // Return value if not failed only!
            if (!succeeded)
            {
                return null;
            }

            return result;
        }


        /// <summary>
        /// Turns an option position into a stored value. For boolean kinds, position 0 stores true
        /// and any other position stores false, matching the BooleanOptions order. For other kinds,
        /// the label at that position supplies the number to store. Input must be a boxed int, or
        /// the argument assert ends the call with null.
        /// </summary>
        private static PropertyValue ComposeOption(Segment segment, List<Label> options, object input)
        {
            //
            // Compose depending on type
            //

            PropertyValue created = new PropertyValue();
            created.SetKind(segment.Header.Kind());

            PropertyValue result = created;
            bool succeeded = false;

            // The input is expected to be the index of the option.
            if (EcResources.Logger.InternalError.AssertArgument(input is int, Localization.Messages.UM()))
                return null;

            if (segment.Header.Kind() == DataKind.B || segment.Header.Kind() == DataKind.b)
            {
                // Any position other than 0 stores false, and boolean kinds get no range check.
                result.SetBool((int)input == 0);
                succeeded = true;
            }
            else
            {
                int index = (int)input;
                // For other kinds, a position outside the option list gives null.
                if (index < 0 || index >= options.Count)
                {
                    return null;
                }

                int number = options[index].Number;
                bool useDefaultSize = true;
                // The stored width is chosen in three steps. First comes the length of the
                // header's current bytes: one, two, or up to four bytes give that width, and
                // longer buffers skip this step. Example: a current two-byte value stores the
                // label number as a UInt16.
                if (segment.Header.Bytes() != null && segment.Header.Bytes().Length > 0)
                {
                    if (segment.Header.Bytes().Length <= 1)
                    {
                        // A number too large for the chosen width makes Convert throw
                        // OverflowException. That exception reaches the caller of ParseBuffer,
                        // because ParseBuffer's option path has no catch.
                        succeeded = result.TrySetUInt32(Convert.ToByte(number), 1);
                        useDefaultSize = false;
                    }
                    else if (segment.Header.Bytes().Length <= 2)
                    {
                        succeeded = result.TrySetUInt32(Convert.ToUInt16(number), 2);
                        useDefaultSize = false;
                    }
                    else if (segment.Header.Bytes().Length <= 4)
                    {
                        succeeded = result.TrySetUInt32(Convert.ToUInt32(number), 4);
                        useDefaultSize = false;
                    }
                }

                // Second, when the current bytes did not decide it, a positive Alignment in bits
                // does. Up to 8 gives one byte, up to 16 gives two, and anything larger gives
                // four.
                if (useDefaultSize && segment.Alignment > 0)
                {
                    useDefaultSize = false;
                    if (segment.Alignment <= 8)
                    {
                        succeeded = result.TrySetUInt32(Convert.ToByte(number), 1);
                    }
                    else if (segment.Alignment <= 16)
                    {
                        succeeded = result.TrySetUInt32(Convert.ToUInt16(number), 2);
                    }
                    else
                    {
                        succeeded = result.TrySetUInt32(Convert.ToUInt32(number), 4);
                    }
                }

                // Last, with neither available, the option count decides: up to 65535 options
                // store two bytes, and more options store four.
                if (useDefaultSize)
                {
                    if (options.Count() <= 65535)
                    {
                        succeeded = result.TrySetUInt32(Convert.ToUInt16(number), 2);
                    }
                    else
                    {
                        succeeded = result.TrySetUInt32(Convert.ToUInt32(number), 4);
                    }
                }
            }

            // Return value if not failed only!
            if (!succeeded)
            {
                return null;
            }

            return result;
        }


        /// <summary>
        /// Mirrors the Segment overload. Register2 and Register3 take position 0 as true, and other
        /// kinds store the chosen child's value.
        /// </summary>
        private static DataValue ComposeOption(Entry2 entry, List<ChoiceOption> options, object input)
        {
            //
            // Compose depending on type
            //

            DataValue created = new DataValue();
            created.DataType(entry.Value().DataType());

            DataValue result = created;
            bool succeeded = false;

            // The input is expected to be the index of the option.
            if (EcResources.Logger.InternalError.AssertArgument(input is int, Localization.Messages.UM()))
                return null;

            if (entry.Value().DataType() == RegisterKind.Register2 || entry.Value().DataType() == RegisterKind.Register3)
            {
                result.AsBool((int)input == 0);
                succeeded = true;
            }
            else
            {
                int index = (int)input;
                if (index < 0 || index >= options.Count)
                {
                    return null;
                }

                int number = options[index].Value();

                bool useDefaultSize = true;
                // The width comes first from the current bytes, then from entry.Access() as a bit
                // count, then from the child count, in the same three steps as the Segment
                // overload.
                if (entry.Value().Bytes() != null && entry.Value().Bytes().Length > 0)
                {
                    if (entry.Value().Bytes().Length <= 1)
                    {
                        succeeded = result.SetUInt32Bits(Convert.ToByte(number), 1);
                        useDefaultSize = false;
                    }
                    else if (entry.Value().Bytes().Length <= 2)
                    {
                        succeeded = result.SetUInt32Bits(Convert.ToUInt16(number), 2);
                        useDefaultSize = false;
                    }
                    else if (entry.Value().Bytes().Length <= 4)
                    {
                        succeeded = result.SetUInt32Bits(Convert.ToUInt32(number), 4);
                        useDefaultSize = false;
                    }
                }

                if (useDefaultSize && entry.Access() > 0)
                {
                    useDefaultSize = false;
                    if (entry.Access() <= 8)
                    {
                        succeeded = result.SetUInt32Bits(Convert.ToByte(number), 1);
                    }
                    else if (entry.Access() <= 16)
                    {
                        succeeded = result.SetUInt32Bits(Convert.ToUInt16(number), 2);
                    }
                    else
                    {
                        succeeded = result.SetUInt32Bits(Convert.ToUInt32(number), 4);
                    }
                }

                if (useDefaultSize)
                {
                    if (options.Count() <= 65535)
                    {
                        succeeded = result.SetUInt32Bits(Convert.ToUInt16(number), 2);
                    }
                    else
                    {
                        succeeded = result.SetUInt32Bits(Convert.ToUInt32(number), 4);
                    }
                }
            }

            // Return value if not failed only!
            if (!succeeded)
            {
                return null;
            }

            return result;
        }


        /// <summary>
        /// Turns user input into a new PropertyValue that matches the segment's kind, without
        /// changing the segment. Kinds in the C through s range go to ComposeNumber, string and
        /// byte-array kinds go to ComposeText, and boolean kinds or labeled segments go to
        /// ComposeOption. Anything else gives null. Because the number range is tested first, a
        /// labeled segment whose kind lies in it is composed as a plain number, not as an option
        /// position.
        /// </summary>
        public static PropertyValue ParseBuffer(Segment segment, object input)
        {
            //
            // Validate
            //
            if (EcResources.Logger.InternalError.Assert(segment != null, Localization.Messages.Um()))
                return null;
            if (EcResources.Logger.InternalError.Assert(input != null, Localization.Messages.UN()))
                return null;

            //
            // Analyze object to create
            //
            List<Label> options = null;
            // For kinds B or b without labels, options stays null. ComposeOption never reads it on
            // its boolean path.
            if (segment.Labels != null)
                options = segment.Labels.Items;

            //
            // Compose depending on type
            //
            PropertyValue result;

            // Internal numbers
            if (segment.Header.Kind() >= DataKind.C && segment.Header.Kind() <= DataKind.s)
            {
                // Text that is no number and numbers out of range, such as 300 for a one-byte
                // kind, give null here.
                try
                {
                    result = ComposeNumber(segment, input);
                }
                catch (System.FormatException)
                {
                    result = null;
                }
                catch (System.OverflowException)
                {
                    result = null;
                }
            }
            else if (segment.Header.Kind() == DataKind.T || segment.Header.Kind() == DataKind.U || (segment.Header.Kind() >= DataKind.d && segment.Header.Kind() <= DataKind.H) || segment.Header.Kind() == DataKind.t || segment.Header.Kind() == DataKind.u || segment.Header.Kind() == DataKind.V || segment.Header.Kind() == DataKind.v || segment.Header.Kind() == DataKind.W)
            {
                // Unlike the number path, this call sits outside any try block, so exceptions from
                // ComposeText reach the caller.
                return ComposeText(segment, input);
            }
            //
            // Boolean values are automatically defined
            //
            else if (segment.Header.Kind() == DataKind.B || segment.Header.Kind() == DataKind.b || segment.Labels != null)
            {
                return ComposeOption(segment, options, input);
            }
            else
            {
                return null;
            }

            return result;
        }


        /// <summary>
        /// Mirrors the Segment overload. Register4 through Register35 go to ComposeNumber inside a
        /// try block that turns FormatException and OverflowException into null. String and byte
        /// kinds go to ComposeText, and Register2, Register3 or entries with children go to
        /// ComposeOption.
        /// </summary>
        public static DataValue ParseBuffer(Entry2 entry, object input)
        {
            //
            // Validate
            //
            if (EcResources.Logger.InternalError.Assert(entry != null, Localization.Messages.Un()))
                return null;
            if (EcResources.Logger.InternalError.Assert(input != null, Localization.Messages.UO()))
                return null;

            //
            // Analyze object to create
            //
            List<ChoiceOption> options = null;
            // Without children, options stays null. ComposeOption reads it only outside the
            // Register2 and Register3 path.
            if (entry.Children() != null)
                options = entry.Children().Items();

            //
            // Compose depending on type
            //
            DataValue result;

            // Internal numbers
            if (entry.Value().DataType() >= RegisterKind.Register4 && entry.Value().DataType() <= RegisterKind.Register35)
            {
                // Text that is no number and numbers out of range give null here.
                try
                {
                    result = ComposeNumber(entry, input);
                }
                catch (System.FormatException)
                {
                    result = null;
                }
                catch (System.OverflowException)
                {
                    result = null;
                }
            }
            else if (entry.Value().DataType() == RegisterKind.Register36 || entry.Value().DataType() == RegisterKind.Register38 || (entry.Value().DataType() >= RegisterKind.Register7 && entry.Value().DataType() <= RegisterKind.Register14) || entry.Value().DataType() == RegisterKind.Register37 || entry.Value().DataType() == RegisterKind.Register39 || entry.Value().DataType() == RegisterKind.Register40 || entry.Value().DataType() == RegisterKind.Register41 || entry.Value().DataType() == RegisterKind.Register42)
            {
                return ComposeText(entry, input);
            }
            //
            // Boolean values are automatically defined
            //
            else if (entry.Value().DataType() == RegisterKind.Register2 || entry.Value().DataType() == RegisterKind.Register3 || entry.Children() != null)
            {
                return ComposeOption(entry, options, input);
            }
            else
            {
                return null;
            }

            return result;
        }


        //
        // Summary:
        //     Take the values from the input array and compose a string representation 
        //     of them. If null is taken, an empty string will be returned. The values 
        //     are composed into a string with a space delimiter of each value.
        //
        public static string ToHexString(byte[] bytes)
        {
            if (bytes != null)
            {
                // BitConverter.ToString gives two uppercase hex digits per byte joined by dashes:
                // {0x0A, 0xFF} gives "0A-FF". Every occurrence of Messages.dO() is then replaced
                // by Messages.BV().
                return BitConverter.ToString(bytes).Replace(Localization.Messages.dO(), Localization.Messages.BV());
            }
            // A null array gives Messages.N() rather than null.
            return Localization.Messages.N();
        }


        //
        // Summary:
        //     Take hex values without separators and convert them into a byte array.
        //
        public static byte[] HexToBytesSafe(string text)
        {
            // Null text ends the call with null through AssertArgument.
            if (EcResources.Logger.InternalError.AssertArgument(text != null, Localization.Messages.Uo()))
                return null;
            try
            {
                /*
                 * Convert none formatted string to text with expected separator.
                 * 
                 * Example: 
                 * 000102
                 */
                string separated = Localization.Messages.N();
                // Steps through the text two characters at a time, appending Messages.BV() after
                // each pair, and hands the result to HexToBytes. An odd length makes the last
                // Substring throw ArgumentOutOfRangeException, which the catch below turns into
                // null, as it does any exception from HexToBytes.
                for (int index = 0; index < text.Length; index += 2)
                {
                    separated += text.Substring(index, 2);
                    separated += Localization.Messages.BV();
                }

                return HexToBytes(separated);
            }
            catch (Exception)
            {
                return null;
            }
        }


        //
        // Summary:
        //     Take the string values and convert them into byte arrays. The input 
        //     string has to be formatted in hex format and delimited with a space 
        //     character.
        //
        public static byte[] HexToBytes(string text)
        {
            //
            // Validate
            //
            if (String.IsNullOrEmpty(text))
            {
                // Null or empty text gives null.
                return null;
            }

            //
            // Create
            //
            string[] tokens = text.Trim().Split(' ');
            if (tokens.Length > 0)
            {
                // The array holds one byte per space-separated token after trimming, so "0A FF 10"
                // gives three bytes: 0x0A, 0xFF and 0x10.
                byte[] bytes = new byte[tokens.Length];
                for (int index = 0; index < tokens.Length; index++)
                {
                    int number;
                    try
                    {
                        // Every token, including empty ones from repeated spaces, goes to
                        // Convert.ToInt32 in base 16. Any exception there makes the whole
                        // conversion return null, so a partial array is never returned.
                        number = Convert.ToInt32(tokens[index], 16);
                    }
                    catch (Exception)
                    {
                        return null; // Failed
                    }
                    // Values outside a byte, including the -1 that an eight-digit token such as
                    // FFFFFFFF reads as, also give null.
                    if (number < 0 || number > 255)
                    {
                        return null; // Failed
                    }

                    bytes[index] = byte.Parse(number.ToString());
                }

                return bytes;
            }

            return null;
        }


        //
        // Summary:
        //     Converts a string into a byte array and returns the bytes transformed 
        //     to a hex string representation. Hex with and without space separators 
        //     is supported.
        //
        public static string ConvertObjectToHex(object input)
        {
            try
            {
                // Non-string input, including null, gives Messages.N(), and so does any failure
                // further down.
                string text = input as string;
                if (text == null)
                    return Localization.Messages.N();
                if (text.Length > 0)
                {
                    // Text of four or more characters with no space is read as unseparated pairs
                    // through HexToBytesSafe, and all other text as space-separated tokens through
                    // HexToBytes. For example, "0aff" takes the first path and "0A" takes the
                    // second because it is shorter than four. The bytes are then rendered again by
                    // ToHexString.
                    byte[] bytes = text.Length >= 4 && text.IndexOf(' ') == -1 ? HexToBytesSafe(text) : HexToBytes(text);
                    if (bytes != null)
                    {
                        return ToHexString(bytes);
                    }
                }

                return Localization.Messages.N();
            }
            catch (Exception)
            {
                return Localization.Messages.N();
            }
        }


        public static string FormatAsHex(Segment segment, object input)
        {
            // Composes input for the segment through ParseBuffer and shows the resulting bytes
            // with ToHexString, so the hex reflects the width the compose step chose. For example,
            // 5 for kind c, which ComposeNumber stores in two bytes, gives two hex pairs. Input
            // that cannot be composed gives Messages.N().
            if (EcResources.Logger.InternalError.Assert(segment != null, Localization.Messages.UP()))
                return null;
            if (EcResources.Logger.InternalError.Assert(input != null, Localization.Messages.Up()))
                return null;
            PropertyValue value = ParseBuffer(segment, input);
            if (value == null)
            {
                return Localization.Messages.N();
            }

            return ToHexString(value.Bytes());
        }


        public static string FormatAsHex(Entry2 entry, object input)
        {
            // Mirrors the Segment overload: the input is parsed for the entry and the composed
            // bytes are shown as hex, or Messages.N() on failure.
            if (EcResources.Logger.InternalError.Assert(entry != null, Localization.Messages.UQ()))
                return null;
            if (EcResources.Logger.InternalError.Assert(input != null, Localization.Messages.Uq()))
                return null;
            DataValue value = ParseBuffer(entry, input);
            if (value == null)
            {
                return Localization.Messages.N();
            }

            return ToHexString(value.Bytes());
        }


        //
        // Summary:
        //     Convert the given hex text to internal format. If the type is a number type 
        //     the numeric value is returned, else the representation of the value.
        //
        public static object EvaluateWithText(Segment segment, string text)
        {
            // A failed assert here returns a boxed false, not null, so callers get a bool in that
            // case.
            if (EcResources.Logger.InternalError.Assert(segment != null, Localization.Messages.UR()))
                return false;
            if (EcResources.Logger.InternalError.Assert(text != null, Localization.Messages.Ur()))
                return false;
            // Puts the parsed hex bytes into the segment's header, reads them through ReadValue
            // and then puts the original buffer back, so the segment is unchanged once ReadValue
            // returns. Text that is not valid hex makes HexToBytes return null, and ReadValue then
            // takes its no-bytes path.
            byte[] original = segment.Header.Bytes();
            segment.Header.SetBytes(HexToBytes(text));

            object result = ReadValue(segment);

            segment.Header.SetBytes(original);
            return result;
        }

        //
        // Summary:
        //     Convert the given hex text to internal format. If the type is a number type 
        //     the numeric value is returned, else the representation of the value.
        //
        public static object EvaluateWithText(Entry2 entry, string text)
        {
            // A failed assert returns a boxed false, as in the Segment overload.
            if (EcResources.Logger.InternalError.Assert(entry != null, Localization.Messages.US()))
                return false;
            if (EcResources.Logger.InternalError.Assert(text != null, Localization.Messages.Us()))
                return false;
            // Swaps the parsed bytes into the entry's value, reads through ReadValue and restores
            // the original bytes afterwards.
            byte[] original = entry.Value().Bytes();
            entry.Value().Bytes(HexToBytes(text));

            object result = ReadValue(entry);

            entry.Value().Bytes(original);
            return result;
        }


        //
        // Summary:
        //     Converts the input value into its string representation (internally).
        //
        public static string FormatBufferValue(Segment segment, object input)
        {
            // Parses input for the segment and renders the composed value with FormatBuffer, so
            // boolean and option values show as option text. Input that cannot be composed gives
            // Messages.N().
            if (EcResources.Logger.InternalError.Assert(segment != null, Localization.Messages.UT()))
                return null;
            if (EcResources.Logger.InternalError.Assert(input != null, Localization.Messages.Ut()))
                return null;
            PropertyValue value = ParseBuffer(segment, input);
            if (value == null)
            {
                return Localization.Messages.N();
            }

            return FormatBuffer(segment, value);
        }


        //
        // Summary:
        //     Converts the input value into its string representation (internally).
        //
        public static string FormatBufferValue(Entry2 entry, object input)
        {
            // Mirrors the Segment overload, rendering the composed DataValue through FormatBuffer.
            if (EcResources.Logger.InternalError.Assert(entry != null, Localization.Messages.UU()))
                return null;
            if (EcResources.Logger.InternalError.Assert(input != null, Localization.Messages.Uu()))
                return null;
            DataValue value = ParseBuffer(entry, input);
            if (value == null)
            {
                return Localization.Messages.N();
            }

            return FormatBuffer(entry, value);
        }


        //
        // Summary:
        //     Converts the input value and returns its formatted representation as it 
        //     would be shown when stored in the parameter.
        //
        public static string FormatStoredBytes(Segment segment, object input)
        {
            // Shows how input would look once stored, using the same FormatValue path as the
            // current value. Input that cannot be composed gives Messages.N().
            if (EcResources.Logger.InternalError.Assert(segment != null, Localization.Messages.UV()))
                return null;
            if (EcResources.Logger.InternalError.Assert(input != null, Localization.Messages.Uv()))
                return null;
            PropertyValue value = ParseBuffer(segment, input);
            if (value == null)
            {
                return Localization.Messages.N();
            }

            // Swaps the composed bytes into the header for the FormatValue call and then puts the
            // original bytes back, so the segment ends as it started.
            byte[] original = segment.Header.Bytes();
            segment.Header.SetBytes(value.Bytes());

            string result = FormatValue(segment);

            segment.Header.SetBytes(original);
            return result;
        }


        //
        // Summary:
        //     Converts the input value and returns its formatted representation as it 
        //     would be shown when stored in the parameter.
        //
        public static string FormatStoredBytes(Entry2 entry, object input)
        {
            if (EcResources.Logger.InternalError.Assert(entry != null, Localization.Messages.UW()))
                return null;
            if (EcResources.Logger.InternalError.Assert(input != null, Localization.Messages.Uw()))
                return null;
            DataValue value = ParseBuffer(entry, input);
            if (value == null)
            {
                return Localization.Messages.N();
            }

            // Same swap for the entry: the composed bytes go in, FormatValue runs, and the
            // original bytes are restored.
            byte[] original = entry.Value().Bytes();
            entry.Value().Bytes(value.Bytes());

            string result = FormatValue(entry);

            entry.Value().Bytes(original);
            return result;
        }


        //
        // Summary:
        //     Converts the input string into a 64 bit value. If the input string starts 
        //     with the hex prefix the hex characters will be parsed. If 'allowNegative' 
        //     is true the value is a decimal number and will be parsed as 'Int64' to 
        //     handle negative values correctly.
        //
        public static ulong ParseUnsigned(string text, bool allowNegative = false)
        {
            // Null gives 0, and so does any text that fails to parse, so 0 cannot tell a parse
            // failure apart from a real zero.
            if (text == null)
            {
                return 0;
            }

            // Text that starts with the Messages.Rs() prefix is read as hex after every occurrence
            // of that prefix is removed. A failed hex parse falls through to the final return of
            // 0.
            if (text.StartsWith(Localization.Messages.Rs()))
            {
                ulong number;
                if (UInt64.TryParse(text.Replace(Localization.Messages.Rs(), Localization.Messages.N()), System.Globalization.NumberStyles.AllowHexSpecifier, null, out number))
                    return number;
            }
            else
            {
                // A decimal number can be a negative value.
                if (allowNegative)
                {
                    // A negative decimal is kept bit for bit by the cast to ulong, which is
                    // unchecked by default. So "-1" gives 18446744073709551615, and WriteBitField
                    // casts it back to -1.
                    long number;
                    if (Int64.TryParse(text, out number))
                        return (ulong)number;
                    return 0;
                }
                else
                {
                    ulong number;
                    // Without allowNegative, a leading minus makes UInt64.TryParse fail, and the
                    // result is 0.
                    if (UInt64.TryParse(text, out number))
                        return number;
                }
            }

            return 0;
        }


        //
        // Summary:
        //     Test if a bit is set and return this value.
        //
        public static bool GetBit(byte value, int bit)
        {
            // Shift binds tighter than &, so this tests value & (1 << bit). Value 0x05 gives true
            // for bit 2 and false for bit 1. Bits 8 through 31 are always false, because the byte
            // is widened to an int with zero upper bits.
            return (value & 1 << bit) != 0;
        }

        //
        // Summary:
        //     Set a bit to the given state.
        //
        public static void SetBit(ref byte value, int bit, bool state)
        {
            // Sets the bit with OR and clears it with AND against the inverted mask. For example,
            // 0xFF with bit 5 cleared becomes 0xDF. The caller's byte is changed through ref.
            if (state)
                value |= (byte)(1 << bit);
            else
                value &= (byte)~(1 << bit);
        }

        //
        // Summary:
        //     Cut the bit part of a byte array, convert it to the given type and return 
        //     its decimal and hex representation.
        //
        public static string ReadBitsAsString(byte[] data, uint byteOffset, uint bitOffset, uint bitSize, string typeName)
        {
            // Reads the field with asBool false, so a one-bit field comes back as int 0 or 1, and
            // shows it as a plain and hex pair.
            return FormatBitPair(ReadBitField(data, byteOffset, bitOffset, bitSize, typeName, false), bitSize);
        }

        //
        // Summary:
        //     String presentation of a number which could be signed or unsigned.
        //
        private static string FormatBitValue(object value, uint bitSize, bool asHex)
        {
            if (value is bool)
            {
                // A bool is turned into byte 1 or 0 so it is formatted like a number.
                value = (bool)value ? (byte)1 : (byte)0;
            }

            if (asHex)
            {
                // Fields of up to 8 bits always use the Messages.UX() format, whatever their boxed
                // type. ReadBitField returns an int for fields under 8 bits, and this test keeps
                // that int on the one-byte format.
                if (bitSize <= 8)
                    return String.Format(Localization.Messages.UX(), value);

                // Wider values pick the format by boxed type. Byte and sbyte use UX, ushort and
                // short use Ux, and uint, ulong, int and any other type use UY.
                if (value is byte)
                    return String.Format(Localization.Messages.UX(), value);

                if (value is ushort)
                    return String.Format(Localization.Messages.Ux(), value);

                if (value is uint)
                    return String.Format(Localization.Messages.UY(), value);

                if (value is ulong)
                    return String.Format(Localization.Messages.UY(), value);

                if (value is sbyte)
                    return String.Format(Localization.Messages.UX(), value);

                if (value is short)
                    return String.Format(Localization.Messages.Ux(), value);

                if (value is int)
                    return String.Format(Localization.Messages.UY(), value);

                return String.Format(Localization.Messages.UY(), value);
            }

            // Without hex the value's own ToString is used. For the hex string that ReadBitField
            // returns when no type name matches, that is the string itself.
            return value.ToString();
        }

        //
        // Summary:
        //     Decimal and hex presentation of a number which could be signed or unsigned.
        //
        public static string FormatBitPair(object value, uint bitSize)
        {
            // A null value gives null. Otherwise the plain and hex texts fill arguments 0 and 1 of
            // the Messages.Iu() format.
            if (EcResources.Logger.InternalError.Assert(value != null, Localization.Messages.Uy()))
                return null;
            string plain = FormatBitValue(value, bitSize, false);
            string hex = FormatBitValue(value, bitSize, true);

            return String.Format(Localization.Messages.Iu(), plain, hex);
        }

        //
        // Summary:
        //     Cut the bit or byte part of a byte array, convert it to the given type 
        //     and return it as object.
        //
        public static object ReadBitField(byte[] data, uint byteOffset, uint bitOffset, uint bitSize, string typeName, bool asBool)
        {
            // Null data, a byteOffset at or past the end, or a null typeName give Messages.S()
            // instead of a value. So do any exception inside the try block and a wide field whose
            // bytes do not fit.
            if (data != null && (uint)data.Length > byteOffset && typeName != null)
            {
                try
                {
                    // Cut bits by pointer start
                    if (bitSize < 8)
                    {
                        // Whole bytes in bitOffset move into byteOffset: byteOffset 2 with
                        // bitOffset 11 becomes byteOffset 3 with bitOffset 3.
                        if (bitOffset >= 8)
                        {
                            uint wholeBytes = bitOffset / 8;
                            byteOffset = byteOffset + wholeBytes;
                            bitOffset = bitOffset - (wholeBytes * 8);
                        }
                        // Only this one byte is read. If the moved byteOffset runs past the array,
                        // the IndexOutOfRangeException is caught and Messages.S() is returned.
                        byte source = data[byteOffset];
                        int bits = 0; // The value of the byte representation of the bits

                        // Bit bitOffset+index of the source becomes bit index of the result.
                        // Example: source 0xB4 (10110100) with bitOffset 2 and bitSize 3 reads
                        // bits 2, 3 and 4 as 1, 0 and 1, giving 5.
                        for (int index = 0; index < (int)bitSize; index++)
                        {
                            if (GetBit(source, (int)bitOffset + index))
                            {
                                int mask = 1 << index;
                                bits |= mask;
                            }
                        }

                        // Only one-bit fields read with asBool set come back as bool. Every other
                        // field under 8 bits comes back as an int.
                        if (bitSize == 1 & asBool)
                        {
                            return bits == 1;
                        }

                        return bits;
                    }
                    // Test if enough bytes are available that we can extract this type without a runtime error!
                    else if ((uint)data.Length >= byteOffset + bitOffset / 8 + bitSize / 8)
                    {
                        // Cut the byte array
                        byte[] part = new byte[bitSize / 8];
                        for (uint index = 0; index < bitSize / 8; index++)
                        {
                            part[index] = data[byteOffset + (bitOffset / 8) + index];
                        }


                        // Convert the byte array to the corresponding type
                        PropertyValue created = new PropertyValue();
                        created.SetBytes(part);

                        PropertyValue converted = created;
                        // The hex text of the copied bytes stays the result when typeName matches
                        // none of the names tested below.
                        object result = ToHexString(part);
                        // typeName is compared by exact string equality with the message texts.
                        // The names in this first chain are the ones BitSizeToTypeName returns for
                        // 8 through 64 bits. Sizes of 3, 5, 6 and 7 bytes are read with the next
                        // wider unsigned getter.
                        if (typeName.Equals(Localization.Messages.er()))
                        {
                            result = converted.AsByte();
                        }
                        else if (typeName.Equals(Localization.Messages.et()))
                        {
                            result = converted.AsUInt16();
                        }
                        else if (typeName.Equals(Localization.Messages.nY()))
                        {
                            result = converted.AsUInt32();
                        }
                        else if (typeName.Equals(Localization.Messages.eT()))
                        {
                            result = converted.AsUInt32();
                        }
                        else if (typeName.Equals(Localization.Messages.ny()))
                        {
                            result = converted.AsUInt64();
                        }
                        else if (typeName.Equals(Localization.Messages.nZ()))
                        {
                            result = converted.AsUInt64();
                        }
                        else if (typeName.Equals(Localization.Messages.nz()))
                        {
                            result = converted.AsUInt64();
                        }
                        else if (typeName.Equals(Localization.Messages.ew()))
                        {
                            result = converted.AsUInt64();
                        }

                        // The chains run one after another, so a match in a later chain replaces a
                        // result set by an earlier one.
                        if (typeName.Equals(Localization.Messages.eS()))
                            result = converted.AsByte();
                        else if (typeName.Equals(Localization.Messages.eU()))
                            result = converted.AsUInt16();
                        else if (typeName.Equals(Localization.Messages.nQ()))
                            result = converted.AsUInt32();

                        if (typeName.Equals(Localization.Messages.eu()))
                        {
                            result = converted.AsSByte();
                        }
                        else if (typeName.Equals(Localization.Messages.eV()))
                        {
                            result = converted.AsInt16();
                        }
                        else if (typeName.Equals(Localization.Messages.nW()))
                        {
                            result = converted.AsInt32();
                        }
                        else if (typeName.Equals(Localization.Messages.ev()))
                        {
                            result = converted.AsInt32();
                        }
                        else if (typeName.Equals(Localization.Messages.nw()))
                        {
                            result = converted.AsInt64();
                        }
                        else if (typeName.Equals(Localization.Messages.nX()))
                        {
                            result = converted.AsInt64();
                        }
                        else if (typeName.Equals(Localization.Messages.nx()))
                        {
                            result = converted.AsInt64();
                        }
                        else if (typeName.Equals(Localization.Messages.eW()))
                        {
                            result = converted.AsInt64();
                        }

                        // Two further names read the copied bytes as float or double.
                        if (typeName.Equals(Localization.Messages.eY()))
                            result = converted.AsSingle();
                        else if (typeName.Equals(Localization.Messages.OA()))
                            result = converted.AsDouble();

                        return result;
                    }
                }
                catch
                {
                    return Localization.Messages.S();
                }
            }

            return Localization.Messages.S();
        }


        //
        // Summary:
        //     Convert input string into its byte representation.
        //
        public static byte[] WriteBitField(byte[] data, uint byteOffset, uint bitOffset, uint bitSize, string typeName, string text)
        {
            // Null text gives null through the assert. The method returns new bytes for the field
            // and only reads data: it never writes back into the array.
            if (EcResources.Logger.InternalError.Assert(text != null, Localization.Messages.UZ()))
                return null;
            if (data != null && (uint)data.Length > byteOffset && typeName != null)
            {
                try
                {
                    // The text is parsed as unsigned once, before anything else. ParseUnsigned
                    // gives 0 for text it cannot read, so unreadable text for a field under 8 bits
                    // writes zeros rather than failing.
                    ulong unsignedValue = ParseUnsigned(text);
                    byte[] result = null;

                    // Cut bits by pointer start
                    if (bitSize < 8)
                    {
                        if (bitOffset >= 8)
                        {
                            uint wholeBytes = bitOffset / 8;
                            byteOffset = byteOffset + wholeBytes;
                            bitOffset = bitOffset - (wholeBytes * 8);
                        }
                        // target is a copy of the byte, so data itself stays unchanged, and only
                        // this one changed byte is returned.
                        byte target = data[byteOffset];

                        // Writes the low bitSize bits of the value starting at bitOffset. Example:
                        // data byte 0xFF with bitOffset 4, bitSize 2 and text "1" sets bit 4 and
                        // clears bit 5, giving 0xDF.
                        for (int index = 0; index < (int)bitSize; index++)
                        {
                            if (GetBit((byte)unsignedValue, index))
                            {
                                SetBit(ref target, (byte)bitOffset + index, true);
                            }
                            else
                            {
                                SetBit(ref target, (byte)bitOffset + index, false);
                            }
                        }

                        result = new byte[1];
                        result[0] = target;
                    }
                    // Test if enough bytes are available that we can extract this type without a runtime error!
                    else if ((uint)data.Length >= byteOffset + bitOffset / 8 + bitSize / 8)
                    {
                        PropertyValue converted = new PropertyValue();
                        // The value starts from the text read as hex tokens by HexToBytes. The
                        // type-name chains below then set it through TrySet calls at the named
                        // byte width.
                        converted.SetBytes(HexToBytes(text));

                        if (typeName.Equals(Localization.Messages.er()))
                        {
                            converted.TrySetUInt64(unsignedValue, 1);
                        }
                        else if (typeName.Equals(Localization.Messages.et()))
                        {
                            converted.TrySetUInt64(unsignedValue, 2);
                        }
                        else if (typeName.Equals(Localization.Messages.nY()) || typeName.Equals(Localization.Messages.eT()))
                        {
                            converted.TrySetUInt64(unsignedValue, 4);
                        }
                        else if (typeName.Equals(Localization.Messages.ny()) || typeName.Equals(Localization.Messages.nZ()) || typeName.Equals(Localization.Messages.nz()) || typeName.Equals(Localization.Messages.ew()))
                        {
                            converted.TrySetUInt64(unsignedValue, 8);
                        }

                        if (typeName.Equals(Localization.Messages.eS()))
                        {
                            converted.TrySetUInt64(unsignedValue, 1);
                        }
                        else if (typeName.Equals(Localization.Messages.eU()))
                        {
                            converted.TrySetUInt64(unsignedValue, 2);
                        }
                        else if (typeName.Equals(Localization.Messages.nQ()))
                        {
                            converted.TrySetUInt64(unsignedValue, 4);
                        }

                        // The signed value comes from a second parse that accepts a leading minus,
                        // so "-2" written to a two-byte signed name stores -2.
                        long signedValue = (long)ParseUnsigned(text, true);
                        if (typeName.Equals(Localization.Messages.eu()))
                        {
                            converted.TrySetInt64(signedValue, 1);
                        }
                        else if (typeName.Equals(Localization.Messages.eV()))
                        {
                            converted.TrySetInt64(signedValue, 2);
                        }
                        else if (typeName.Equals(Localization.Messages.nW()) || typeName.Equals(Localization.Messages.ev()))
                        {
                            converted.TrySetInt64(signedValue, 4);
                        }
                        else if (typeName.Equals(Localization.Messages.nw()) || typeName.Equals(Localization.Messages.nX()) || typeName.Equals(Localization.Messages.nx()) || typeName.Equals(Localization.Messages.eW()))
                        {
                            converted.TrySetInt64(signedValue, 8);
                        }

                        // Float names parse the text with Single.Parse or Double.Parse. A
                        // FormatException there is caught by the catch below and gives null.
                        if (typeName.Equals(Localization.Messages.eY()))
                        {
                            converted.SetSingle(Single.Parse(text));
                        }
                        else if (typeName.Equals(Localization.Messages.OA()))
                        {
                            converted.SetDouble(Double.Parse(text));
                        }

                        result = converted.Bytes();
                    }
                    return result;
                }
                catch
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        //
        // Summary:
        //     Converts a bit size into the name of the matching type.
        //
        public static string BitSizeToTypeName(uint bitSize)
        {
            // Only multiples of 8 from 8 to 64 map to a name, and those names are the ones
            // ReadBitField and WriteBitField compare typeName against.
            if (bitSize % 8 == 0)
            {
                if (bitSize == 8)
                {
                    return Localization.Messages.er();
                }

                if (bitSize == 16)
                {
                    return Localization.Messages.et();
                }

                if (bitSize == 24)
                {
                    return Localization.Messages.nY();
                }

                if (bitSize == 32)
                {
                    return Localization.Messages.eT();
                }

                if (bitSize == 40)
                {
                    return Localization.Messages.ny();
                }

                if (bitSize == 48)
                {
                    return Localization.Messages.nZ();
                }

                if (bitSize == 56)
                {
                    return Localization.Messages.nz();
                }

                if (bitSize == 64)
                {
                    return Localization.Messages.ew();
                }
            }

            // Any other size, such as 12 or 72, is formatted into the Messages.Uz() text with the
            // size as argument 0.
            return String.Format(Localization.Messages.Uz(), bitSize);
        }

        //
        // Summary:
        //     Computes a hash code from the string input without using any platform specific routines.
        //
        public static string ComputeHash(string text)
        {
            // Null text gives null through AssertArgument. Otherwise the result comes straight
            // from EcHash.Compute.
            if (EcResources.Logger.InternalError.AssertArgument(text != null, Localization.Messages.uA()))
                return null;
            return EcHash.Compute(text);
        }
    }
}
