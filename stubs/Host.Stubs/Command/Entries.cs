// Stand-in for the civil tools' command entries (tool settings): named values that the host
// sets by name (`FilePath=/data/dgn`) or through a located object.
using System;

namespace Bentley.CifNET.Objects
{
    /// <summary>How an entry shows in the tool settings.</summary>
    [Flags]
    public enum EntryDescriptorUIFeatures
    {
        TypeSpecificButton = 1,
        Locatable = 2,
        Lockable = 4,
    }

    /// <summary>A named entry of a command.</summary>
    public class ParameterEntryDescriptor
    {
        internal ParameterEntryDescriptor(string name) { Name = name; }

        internal string Name { get; }

        /// <summary>Sets the value from host text; false when the text does not fit.</summary>
        internal virtual bool SetText(string text) => false;

        internal virtual string Text => "";
    }

    public class StringEntryDescriptor : ParameterEntryDescriptor
    {
        internal StringEntryDescriptor(string name, string value) : base(name) { Value = value; }

        public string Value { get; internal set; }

        internal override bool SetText(string text) { Value = text; return true; }
        internal override string Text => Value;
    }

    public class BoolEntryDescriptor : ParameterEntryDescriptor
    {
        internal BoolEntryDescriptor(string name, bool value) : base(name) { Value = value; }

        public bool Value { get; internal set; }

        /// <summary>Accepts true/false (any case).</summary>
        internal override bool SetText(string text)
        {
            if (!bool.TryParse(text, out bool b)) return false;
            Value = b;
            return true;
        }

        internal override string Text => Value.ToString();
    }

    /// <summary>An entry holding an object the user locates with a data point.</summary>
    public class ObjectEntryDescriptor : ParameterEntryDescriptor
    {
        internal ObjectEntryDescriptor(string name) : base(name) { }

        /// <summary>Null until the host locates an object.</summary>
        public ObjectKey ObjectKey { get; internal set; }

        internal override string Text => ObjectKey == null ? "(none)" : "(located)";
    }
}

namespace Bentley.CifNET.Objects.Data
{
    /// <summary>Default value of a string entry.</summary>
    public class StringEntry
    {
        public StringEntry(string value) { Value = value; }
        internal string Value { get; }
    }

    /// <summary>Default value of a bool entry.</summary>
    public class BoolEntry
    {
        public BoolEntry(bool value) { Value = value; }
        internal bool Value { get; }
    }
}
