// Stand-in for the host's EC property model and its property pane: a command's tool settings
// as named properties, with the extended types (converter, browse editor) a command attaches.
using System;
using System.Collections.Generic;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;

namespace Bentley.ECObjects.Schema
{
    /// <summary>A property of an EC instance.</summary>
    public interface IECProperty { }

    /// <summary>Stand-in property: its name and the extended type set on it.</summary>
    internal class ECProperty : IECProperty
    {
        internal ECProperty(string name) { Name = name; }
        internal string Name { get; }
        internal ECInstance ExtendedType { get; set; }
    }
}

namespace Bentley.ECObjects.Instance
{
    /// <summary>An instance holding named property values.</summary>
    public interface IECInstance
    {
        IECPropertyValue this[string propertyName] { get; }
    }

    /// <summary>The value of one property of an instance.</summary>
    public interface IECPropertyValue
    {
        IECProperty Property { get; }
    }

    /// <summary>Stand-in instance: a name and its properties; an unknown name gives null.</summary>
    internal class ECInstance : IECInstance
    {
        readonly Dictionary<string, ECPropertyValue> values = new Dictionary<string, ECPropertyValue>();
        internal ECInstance(string name) { Name = name; }
        internal string Name { get; }
        internal Type TypeConverter { get; set; }
        internal Type UIEditor { get; set; }

        public IECPropertyValue this[string propertyName] =>
            values.TryGetValue(propertyName, out var v) ? v : null;

        internal void AddProperty(string name) => values[name] = new ECPropertyValue(new ECProperty(name));
    }

    internal class ECPropertyValue : IECPropertyValue
    {
        internal ECPropertyValue(ECProperty property) { Property = property; }
        public IECProperty Property { get; }
    }
}

namespace Bentley.ECObjects.UI
{
    /// <summary>Extended types: a named type carrying a type converter and a WinForms editor.</summary>
    public static class ECPropertyPane
    {
        public static IECInstance CreateExtendedType(string name) => new ECInstance(name);

        public static void SetExtendedTypeTypeConverter(IECInstance extendedType, Type converterType) =>
            ((ECInstance)extendedType).TypeConverter = converterType;

        public static void SetExtendedTypeWinFormUIEditor(IECInstance extendedType, Type editorType) =>
            ((ECInstance)extendedType).UIEditor = editorType;

        public static void SetExtendedType(IECProperty property, IECInstance extendedType) =>
            ((ECProperty)property).ExtendedType = (ECInstance)extendedType;
    }

    /// <summary>The control that shows a command's tool settings (the host prints them instead).</summary>
    public class ECInstanceDisplayControlBase
    {
        internal ECInstanceDisplayControlBase(IECInstance instance) { Instance = instance; }
        internal IECInstance Instance { get; }
    }

    public interface IECPresentationFilter { }

    public interface IECContextMenuProvider { }
}

namespace Bentley.CifNET.UI.Controls
{
    /// <summary>Converter of string entries shown in the property pane (text as is).</summary>
    public class ECStringEntryTypeConverter : System.ComponentModel.StringConverter { }
}
