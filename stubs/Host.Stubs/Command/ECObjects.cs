// Stand-in for the host's EC property model and its property pane: a command's tool settings
// as named properties; the extended types (converter, browse editor) a command attaches change nothing here.
using System;
using System.Collections.Generic;
using Bentley.ECObjects.Instance;
using Bentley.ECObjects.Schema;

namespace Bentley.ECObjects.Schema
{
    /// <summary>A property of an EC instance.</summary>
    public interface IECProperty { }

    /// <summary>Stand-in property (the host shows no property pane, so nothing is kept on it).</summary>
    internal class ECProperty : IECProperty { }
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

    /// <summary>Stand-in instance: its properties by name.</summary>
    internal class ECInstance : IECInstance
    {
        readonly Dictionary<string, ECPropertyValue> values = new Dictionary<string, ECPropertyValue>();

        public IECPropertyValue this[string propertyName] => values[propertyName];

        internal void AddProperty(string name) => values[name] = new ECPropertyValue(new ECProperty());
    }

    internal class ECPropertyValue : IECPropertyValue
    {
        internal ECPropertyValue(ECProperty property) { Property = property; }
        public IECProperty Property { get; }
    }
}

namespace Bentley.ECObjects.UI
{
    /// <summary>Extended types (converter, WinForms editor) for the property pane; the host shows no pane, so they change nothing.</summary>
    public static class ECPropertyPane
    {
        public static IECInstance CreateExtendedType(string name) => new ECInstance();

        public static void SetExtendedTypeTypeConverter(IECInstance extendedType, Type converterType) { }

        public static void SetExtendedTypeWinFormUIEditor(IECInstance extendedType, Type editorType) { }

        public static void SetExtendedType(IECProperty property, IECInstance extendedType) { }
    }

    /// <summary>The control that shows a command's tool settings (the host prints them instead).</summary>
    public class ECInstanceDisplayControlBase
    {
        internal ECInstanceDisplayControlBase() { }
    }

    public interface IECPresentationFilter { }

    public interface IECContextMenuProvider { }
}

namespace Bentley.CifNET.UI.Controls
{
    /// <summary>Converter of string entries shown in the property pane (text as is).</summary>
    public class ECStringEntryTypeConverter : System.ComponentModel.StringConverter { }
}
