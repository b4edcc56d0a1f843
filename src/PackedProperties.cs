/*
 * Holds a message's profiler fields as a dictionary of name to text, parsed from and written back
 * to one string property, Profiler.PackedProperties, on a TestStand output message. The
 * constructor splits that string into lines of the form "name = value". Typed getters and setters
 * convert each value on demand, and Serialize joins the entries back into the same form on a
 * message object. Edits made through the setters reach the message only when Serialize runs. A
 * string containing a quote or newline is escaped through the engine utility when stored, and a
 * stored value starting with a quote is unescaped when read.
 */
using NationalInstruments.TestStand.Interop.API;
using System;
using System.Collections.Generic;
using System.Text;

namespace NationalInstruments.TestStand.Profiler
{
    internal class PackedProperties
    {
        /// <summary>
        /// Each line is split only at the first occurrence of this separator, so values may
        /// themselves contain " = ".
        /// </summary>
        static readonly string sValueSeparator = " = ";
        static readonly string sLineSeparator = "\n";
        static readonly char[] sLineSeparatorArray = new char[] { '\n' };
        /// <summary>
        /// These characters would break the line format or mark the start of an escaped value, so
        /// SetString escapes any value that contains one.
        /// </summary>
        static readonly char[] sCharactersThatNeedEscapingArray = new char[] { '"', '\n' };
        static readonly string[] sValueSeparatorArray = new string[] { sValueSeparator };

        // Strings for supported subproperty names
        internal static readonly string sProfilerOutputMessageSubProperty_ProfilerMechanism = "Mechanism";
        internal static readonly string sProfilerOutputMessageSubProperty_Operation = "Operation";
        internal static readonly string sProfilerOutputMessageSubProperty_State = "State";
        internal static readonly string sProfilerOutputMessageSubProperty_Name = "Name";
        internal static readonly string sProfilerOutputMessageSubProperty_FromProcessModel = "FromProcessModel";
        internal static readonly string sProfilerOutputMessageSubProperty_ThreadId = "ThreadId";
        internal static readonly string sProfilerOutputMessageSubProperty_ThreadDisplayName = "ThreadDisplayName";
        internal static readonly string sProfilerOutputMessageSubProperty_ExecutionId = "ExecutionId";
        internal static readonly string sProfilerOutputMessageSubProperty_ExecutionDisplayName = "ExecutionDisplayName";
        internal static readonly string sProfilerOutputMessageSubProperty_AdapterKeyName = "AdapterKeyName";
        internal static readonly string sProfilerOutputMessageSubProperty_FileDisplayName = "FileDisplayName";
        internal static readonly string sProfilerOutputMessageSubProperty_Sequence = "Sequence";
        internal static readonly string sProfilerOutputMessageSubProperty_StepGroup = "StepGroup";
        internal static readonly string sProfilerOutputMessageSubProperty_Step = "Step";
        internal static readonly string sProfilerOutputMessageSubProperty_StepIndex = "StepIndex";
        internal static readonly string sProfilerOutputMessageSubProperty_SocketIndex = "TestSockets.MyIndex";
        internal static readonly string sProfilerOutputMessageSubProperty_SocketCount = "TestSockets.Count";
        internal static readonly string sProfilerOutputMessageSubProperty_TimeoutPeriod = "TimeoutPeriod";

        /// <summary>
        /// Names the message property that holds the packed text. The other Profiler.* names below
        /// are read by EventCracker as separate properties on the message, not as packed entries.
        /// </summary>
        internal static readonly string sProfilerOutputMessageSubProperty_PackedProperties = "Profiler.PackedProperties";
        internal static readonly string sProfilerOutputMessageSubProperty_BatchType = "Profiler.BatchType";
        internal static readonly string sProfilerOutputMessageSubProperty_NameUniquification = "Profiler.NameUniquification";
        internal static readonly string sProfilerOutputMessageSubProperty_ResourceAlternativeIndex = "Profiler.ResourceAlternativeIndex";
        internal static readonly string sProfilerOutputMessageSubProperty_UseResourceStepDescription = "Profiler.UseResourceStepDescription";
        internal static readonly string sProfilerOutputMessageSubProperty_ModulePath = "ModulePath";
        internal static readonly string sProfilerOutputMessageSubProperty_ModuleEnvironment = "ModuleEnvironment";
        internal static readonly string sProfilerOutputMessageSubProperty_ModuleInputsAndOutputs = "ModuleInputsAndOutputs";

        // Class Members
        private Dictionary<string, string> mPropertyValues = new Dictionary<string, string>();

        public PackedProperties(PropertyObject outputMessageObj)
        {
            // Empty lines are dropped, so an empty packed string yields no entries. For example,
            // "Mechanism = Queue\nName = a = b" gives Mechanism→"Queue" and Name→"a = b", because
            // a split count of 2 keeps the rest of the line together.
            string[] propertyStrings = outputMessageObj.GetValString(sProfilerOutputMessageSubProperty_PackedProperties, 0).Split(sLineSeparatorArray, StringSplitOptions.RemoveEmptyEntries);
            foreach (string propertyString in propertyStrings)
            {
                string[] propertyNameValue = propertyString.Split(sValueSeparatorArray, 2, StringSplitOptions.None);
                // A line without " = " splits into one element, so indexing [1] throws. A repeated
                // name makes Add throw, so each name may appear only once.
                mPropertyValues.Add(propertyNameValue[0], propertyNameValue[1]);
            }
        }

        public double GetNumber(string propertyName)
        {
            // Throws KeyNotFoundException when the name is absent and a FormatException when the
            // text is not a number. SetNumber formats and this parses with the current culture.
            return double.Parse(mPropertyValues[propertyName]);
        }

        public bool TryGetNumber(string propertyName, out double value)
        {
            string valueText;
            if (mPropertyValues.TryGetValue(propertyName, out valueText))
            {
                value = double.Parse(valueText);
                return true;
            }
            else
            {
                value = 0;
                return false;
            }
        }

        public void SetNumber(string propertyName, double value)
        {
            // Overwrites any earlier value for the name rather than adding a second entry.
            mPropertyValues[propertyName] = value.ToString();
        }

        private bool ParseBoolean(string valueText)
        {
            // Accepts exactly True or False in any letter case, which covers what SetBoolean
            // writes through bool.ToString.
            if (string.Compare(valueText, "True", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return true;
            }
            else if (string.Compare(valueText, "False", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return false;
            }
            else
            {
                throw new Exception("Invalid Boolean: " + valueText);
            }
        }

        public bool GetBoolean(string propertyName)
        {
            return ParseBoolean(mPropertyValues[propertyName]);
        }

        public bool TryGetBoolean(string propertyName, out bool value)
        {
            string valueText;
            if (mPropertyValues.TryGetValue(propertyName, out valueText))
            {
                value = ParseBoolean(valueText);
                return true;
            }
            else
            {
                value = false;
                return false;
            }
        }

        public void SetBoolean(string propertyName, bool value)
        {
            mPropertyValues[propertyName] = value.ToString();
        }

        public string ParseString(string valueText)
        {
            // Only a value whose first character is a quote is treated as escaped; an empty value
            // or any other text is returned as stored.
            if (valueText.Length > 0 && valueText[0] == '\"')
            {
                IEngine engine = EngineSingleton.Engine;
                return engine.Utility.Unescape(valueText, 1);
            }
            else
            {
                return valueText;
            }
        }

        public string GetString(string propertyName)
        {
            return ParseString(mPropertyValues[propertyName]);
        }

        public bool TryGetString(string propertyName, out string value)
        {
            string valueText;
            if (mPropertyValues.TryGetValue(propertyName, out valueText))
            {
                value = ParseString(valueText);
                return true;
            }
            else
            {
                value = null;
                return false;
            }
        }

        public void SetString(string propertyName, string value)
        {
            // Escaping is needed because a raw newline would split the entry across two lines when
            // Serialize joins entries, and the constructor would then read the second part as a
            // line of its own. A null value throws here.
            if (value.IndexOfAny(sCharactersThatNeedEscapingArray) >= 0)
            {
                IEngine engine = EngineSingleton.Engine;
                value = engine.Utility.Escape(value, 1);
            }
            mPropertyValues[propertyName] = value;
        }

        public bool Exists(string propertyName)
        {
            return mPropertyValues.ContainsKey(propertyName);
        }

        public void Delete(string propertyName)
        {
            // Removing a name that is not present does nothing.
            mPropertyValues.Remove(propertyName);
        }

        public void Serialize(PropertyObject outputMessageObj)
        {
            StringBuilder packedPropertyText = new StringBuilder();
            foreach (KeyValuePair<string, string> keyValue in mPropertyValues)
            {
                // The separator goes only between entries, so no trailing newline is written.
                // Entries come out in dictionary enumeration order, and an empty dictionary writes
                // an empty string.
                if (packedPropertyText.Length > 0)
                {
                    packedPropertyText.Append(sLineSeparator);
                }
                packedPropertyText.Append(keyValue.Key);
                packedPropertyText.Append(sValueSeparator);
                packedPropertyText.Append(keyValue.Value);

            }
            outputMessageObj.SetValString(sProfilerOutputMessageSubProperty_PackedProperties, 0, packedPropertyText.ToString());
        }
    }
}
