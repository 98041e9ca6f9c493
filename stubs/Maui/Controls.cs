// Stand-in for Microsoft.Maui.Controls' elements: a plain element tree with bindings, no rendering.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public sealed class BindableProperty
{
    internal BindableProperty(string propertyName) => PropertyName = propertyName;
    public string PropertyName { get; }
}

public class BindableObject : INotifyPropertyChanged
{
    readonly List<(string Property, string Path)> bindings = new();
    object context, source;

    public event PropertyChangedEventHandler PropertyChanged;

    public object BindingContext
    {
        get => context ?? (this as Element)?.Parent?.BindingContext;
        set { context = value; ApplyBindings(); }
    }

    public void SetBinding(BindableProperty property, string path)
    {
        bindings.Add((property.PropertyName, path));
        ApplyBindings();
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    internal virtual void ApplyBindings()
    {
        if (source != BindingContext)
        {
            if (source is INotifyPropertyChanged old) old.PropertyChanged -= SourceChanged;
            source = BindingContext;
            if (source is INotifyPropertyChanged now) now.PropertyChanged += SourceChanged;
        }
        foreach (var b in bindings) Update(b.Path);
    }

    void SourceChanged(object sender, PropertyChangedEventArgs e) => Update(e.PropertyName);

    void Update(string path)
    {
        var from = source?.GetType().GetProperty(path);
        if (from == null) return;
        // Binding here copies one source property of exactly that name onto the element and
        // nothing flows back, while MAUI follows dotted paths and binds Entry.Text two-way by
        // default.
        foreach (var b in bindings.Where(b => b.Path == path)) GetType().GetProperty(b.Property).SetValue(this, from.GetValue(source));
    }
}

public class Element : BindableObject
{
    Element parent;
    public Element Parent { get => parent; set { parent = value; ApplyBindings(); OnParentSet(); } }
    public string StyleId { get; set; }
    public virtual IEnumerable<Element> LogicalChildren => [];
    protected virtual void OnParentSet() { }
    public IEnumerable<Element> GetVisualTreeDescendants() => LogicalChildren.Where(c => c != null).SelectMany(c => c.GetVisualTreeDescendants()).Prepend(this);

    internal override void ApplyBindings()
    {
        base.ApplyBindings();
        foreach (var c in LogicalChildren.Where(c => c != null)) c.ApplyBindings();
    }
}

public class VisualElement : Element
{
    public static readonly BindableProperty IsVisibleProperty = new("IsVisible");
    public bool IsVisible { get; set; } = true;
    public bool IsFocused { get; private set; }
    public Color BackgroundColor { get; set; }
    public IList<Behavior> Behaviors { get; } = new List<Behavior>();
    /// <summary>
    /// Focus always succeeds here and leaves other fields' IsFocused unchanged, while in MAUI only
    /// one control holds focus at a time.
    /// </summary>
    public bool Focus() => IsFocused = true;
    public void Unfocus() => IsFocused = false;
}

public class View : VisualElement
{
    public LayoutOptions HorizontalOptions { get; set; }
    public LayoutOptions VerticalOptions { get; set; }
    public IList<TapGestureRecognizer> GestureRecognizers { get; } = new List<TapGestureRecognizer>();
}

public enum LayoutOptions { Start, Center, End, Fill, StartAndExpand, CenterAndExpand, EndAndExpand, FillAndExpand }

public class Layout : View
{
    public Layout() => Children = new ChildCollection(this);
    public IList<View> Children { get; }
    public Thickness Padding { get; set; }
    public override IEnumerable<Element> LogicalChildren => Children;

    sealed class ChildCollection(Element owner) : Collection<View>
    {
        protected override void InsertItem(int index, View item)
        {
            base.InsertItem(index, item);
            // Removing a child leaves its Parent set here, while MAUI clears it.
            item.Parent = owner;
        }
    }
}

public class StackLayout : Layout { }
public class Grid : Layout { }

public class ScrollView : View
{
    View content;
    public View Content { get => content; set { content = value; value.Parent = this; } }
    public override IEnumerable<Element> LogicalChildren => [content];
}

public class Entry : View
{
    public string Text { get; set; }
    public string Placeholder { get; set; }
    public bool IsPassword { get; set; }
}

public class Label : View
{
    public string Text { get; set; }
}

public class Button : View
{
    public string Text { get; set; }
    public event EventHandler Clicked;
    public void SendClicked() => Clicked?.Invoke(this, EventArgs.Empty);
}

public class CheckBox : View
{
    public bool IsChecked { get; set; }
}

public class Image : View { }

public class ActivityIndicator : View
{
    public static readonly BindableProperty IsRunningProperty = new("IsRunning");
    public bool IsRunning { get; set; }
    public Color Color { get; set; }
}

public class TapGestureRecognizer
{
    public event EventHandler<EventArgs> Tapped;
    public void SendTapped(View sender) => Tapped?.Invoke(sender, EventArgs.Empty);
}

public class Behavior { }

public class ResourceDictionary : Dictionary<string, object>
{
    public IList<ResourceDictionary> MergedDictionaries { get; } = new List<ResourceDictionary>();

    public new bool TryGetValue(string key, out object value)
    {
        if (base.TryGetValue(key, out value)) return true;
        foreach (var d in MergedDictionaries.Reverse()) if (d.TryGetValue(key, out value)) return true;
        return false;
    }
}

public class Style
{
    /// <summary>
    /// A type name string here; MAUI's Style.TargetType is a Type.
    /// </summary>
    public string TargetType { get; set; }
    public IList<Setter> Setters { get; } = new List<Setter>();
}

public class Setter
{
    public string Property { get; set; }
    public object Value { get; set; }
}
