// Stand-in for MAUI's XAML loading: builds a page's elements from its embedded .xaml at InitializeComponent.
using System.Collections;
using System.Globalization;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls.Xaml;

public sealed class XamlLoader
{
    static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2009/xaml";
    readonly object root;
    readonly string resource;
    readonly List<ResourceDictionary> scope = new();

    XamlLoader(object root, string resource) => (this.root, this.resource) = (root, resource);

    // builds root from its .xaml, each x:Name into root's field of that name
    public static void Load(object root, string resource)
    {
        var loader = new XamlLoader(root, resource);
        loader.Build(loader.Read(resource), root);
    }

    XElement Read(string name)
    {
        using var stream = root.GetType().Assembly.GetManifestResourceStream(name) ?? throw new FileNotFoundException(name);
        return XDocument.Load(stream).Root;
    }

    object Build(XElement x, object target)
    {
        if (x.Name.LocalName == "Color") return Color.Parse(x.Value.Trim());
        // Elements are matched by local name among the public types of XamlLoader's own assembly,
        // ignoring their XML namespace, unlike MAUI's xmlns-based lookup.
        target ??= Activator.CreateInstance(typeof(XamlLoader).Assembly.GetTypes().First(t => t.IsPublic && t.Name == x.Name.LocalName));
        if (target is ResourceDictionary own) scope.Add(own);
        foreach (var a in x.Attributes()) Set(target, a);
        foreach (var child in x.Elements())
        {
            var property = child.Name.LocalName.Split('.');
            if (property.Length == 1)
            {
                Add(target, (string)child.Attribute(X + "Key"), Build(child, null));
                continue;
            }
            var p = target.GetType().GetProperty(property[1]);
            foreach (var item in child.Elements())
            {
                var value = Build(item, null);
                if (p.GetValue(target) is IList list) list.Add(value);
                else p.SetValue(target, value);
            }
        }
        if (target is ResourceDictionary done) scope.Remove(done);
        return target;
    }

    static void Add(object parent, string key, object child)
    {
        switch (parent)
        {
            case ResourceDictionary d: d[key ?? ((Style)child).TargetType] = child; break;
            // Styles are only collected; nothing here applies their setters to elements, while
            // MAUI applies them.
            case Style s: s.Setters.Add((Setter)child); break;
            case Layout l: l.Children.Add((View)child); break;
            default: parent.GetType().GetProperty("Content").SetValue(parent, child); break;
        }
    }

    void Set(object target, XAttribute a)
    {
        string name = a.Name.LocalName, text = a.Value;
        // Attached properties such as Grid.Row are skipped here, while MAUI sets them.
        if (a.IsNamespaceDeclaration || name.Contains('.')) return;
        if (a.Name.Namespace == X)
        {
            if (name != "Name" || target == root) return;
            ((Element)target).StyleId = text;
            root.GetType().GetField(text, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(root, target);
            return;
        }
        if (target is ResourceDictionary && name == "Source")
        {
            var folder = Path.GetDirectoryName(resource);
            Build(Read(string.IsNullOrEmpty(folder) ? text : folder + "/" + text), target);
            return;
        }
        var ev = target.GetType().GetEvent(name);
        if (ev != null)
        {
            var handler = root.GetType().GetMethod(text, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) ?? throw new MissingMethodException(root.GetType().Name, text);
            ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, root, handler));
            return;
        }
        var p = target.GetType().GetProperty(name);
        if (text.StartsWith("{Binding"))
        {
            // Only the path is kept; Mode, Converter and other Binding settings are ignored here,
            // while MAUI applies them.
            if (p != null) ((BindableObject)target).SetBinding(new BindableProperty(name), Regex.Match(text, @"\{Binding (Path=)?(\w+)").Groups[2].Value);
            return;
        }
        var value = text.StartsWith('{') ? Markup(text) : text;
        if (p?.CanWrite == true) p.SetValue(target, value is string s ? Convert(s, p.PropertyType) : value);
    }

    // {StaticResource Key}, or {AppThemeBinding Light=..., Dark=...}: each of its values resolved, the Light one taken
    object Markup(string text)
    {
        if (text.StartsWith("{StaticResource ")) return Resource(text[16..^1].Trim());
        if (!text.StartsWith("{AppThemeBinding ")) throw new NotSupportedException(text);
        return Regex.Matches(text, @"(\w+)=(\{[^}]*\}|[^,}]*)")
            .ToDictionary(m => m.Groups[1].Value, m => m.Groups[2].Value.StartsWith('{') ? Markup(m.Groups[2].Value) : m.Groups[2].Value.Trim())["Light"];
    }

    object Resource(string key)
    {
        foreach (var d in Enumerable.Reverse(scope).Append(Application.Current?.Resources))
        {
            if (d != null && d.TryGetValue(key, out var value)) return value;
        }
        // A missing key throws KeyNotFoundException here, while MAUI reports a XamlParseException.
        throw new KeyNotFoundException($"StaticResource not found for key {key}");
    }

    static object Convert(string text, Type type)
    {
        if (type == typeof(string) || type == typeof(object)) return text;
        if (type == typeof(Color)) return Color.Parse(text);
        if (type.IsEnum) return Enum.Parse(type, text);
        if (type == typeof(Thickness))
        {
            var n = text.Split(',').Select(v => double.Parse(v, CultureInfo.InvariantCulture)).ToArray();
            return n.Length switch { 1 => new Thickness(n[0]), 2 => new Thickness(n[0], n[1]), _ => new Thickness(n[0], n[1], n[2], n[3]) };
        }
        return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
    }
}
