// Stand-in for Microsoft.Maui.Controls' pages, Shell navigation, Application and hosting: no rendering.
namespace Microsoft.Maui.Controls;

public interface IQueryAttributable
{
    void ApplyQueryAttributes(IDictionary<string, object> query);
}

public class Page : VisualElement
{
    public string Title { get; set; }

    // an alert is a line on standard output, dismissed at once
    public Task DisplayAlert(string title, string message, string cancel)
    {
        Console.WriteLine($"{title}: {message}");
        return Task.CompletedTask;
    }

    protected virtual bool OnBackButtonPressed() => false;

    // the phone's back key: when the page doesn't take it, a pushed page is popped
    public bool SendBackButtonPressed() => OnBackButtonPressed() || (Shell.Current?.Pop(this) ?? false);
}

public class ContentPage : Page
{
    View content;
    /// <summary>
    /// Setting Content to null throws here, while MAUI accepts it.
    /// </summary>
    public View Content { get => content; set { content = value; value.Parent = this; } }
    public override IEnumerable<Element> LogicalChildren => [content];
}

public class DataTemplate(Type type)
{
    public object CreateContent() => Activator.CreateInstance(type);
}

public class ShellContent
{
    public string Route { get; set; }
    public DataTemplate ContentTemplate { get; set; }
    public object Content { get; set; }
}

public static class Routing
{
    internal static readonly Dictionary<string, Type> Routes = new();
    public static void RegisterRoute(string route, Type type) => Routes[route] = type;
}

public class Shell : Page
{
    readonly List<(string Route, Page Page)> stack = new();

    public static Shell Current => Application.Current?.MainPage as Shell;
    public IList<ShellContent> Items { get; } = new List<ShellContent>();
    public string CurrentRoute => Show().Route;
    public Page CurrentPage => Show().Page;

    (string Route, Page Page) Show()
    {
        lock (stack)
        {
            if (stack.Count == 0) GoToAsync("//" + Items[0].Route);
            return stack[^1];
        }
    }

    public Task GoToAsync(string route) => GoToAsync(route, true, null);

    // "//route?k=v" shows that ShellContent's page (made once) and drops pushed pages; "route" or "/route" pushes a new page
    public Task GoToAsync(string route, bool animate, IDictionary<string, object> parameters)
    {
        var parts = route.Split('?', 2);
        var query = new Dictionary<string, object>(parameters ?? new Dictionary<string, object>());
        foreach (var pair in parts.Length > 1 ? parts[1].Split('&', StringSplitOptions.RemoveEmptyEntries) : [])
        {
            var kv = pair.Split('=', 2);
            query[Uri.UnescapeDataString(kv[0])] = Uri.UnescapeDataString(kv.Length > 1 ? kv[1] : "");
        }
        var name = parts[0].Trim('/');
        Page page;
        lock (stack)
        {
            if (parts[0].StartsWith("//"))
            {
                var item = Items.FirstOrDefault(i => i.Route == name) ?? throw new ArgumentException($"Unknown route: {route}");
                page = (Page)(item.Content ??= item.ContentTemplate.CreateContent());
                stack.Clear();
            }
            else
            {
                page = (Page)Activator.CreateInstance(Routing.Routes.TryGetValue(name, out var type) ? type : throw new ArgumentException($"Unknown route: {route}"));
            }
            stack.Add((name, page));
        }
        if (query.Count > 0 && page is IQueryAttributable target) target.ApplyQueryAttributes(query);
        // Navigation is done before this returns, while MAUI's GoToAsync may still be navigating
        // until its task completes.
        return Task.CompletedTask;
    }

    internal bool Pop(Page page)
    {
        lock (stack)
        {
            if (stack.Count < 2 || stack[^1].Page != page) return false;
            stack.RemoveAt(stack.Count - 1);
            return true;
        }
    }
}

public class Application
{
    public Application() => Current = this;
    public static Application Current { get; private set; }
    public Page MainPage { get; set; }
    public ResourceDictionary Resources { get; set; } = new();
    // set by Quit(): the host then ends
    public bool Ended { get; private set; }
    /// <summary>
    /// Quit only sets Ended here; MAUI's Quit closes the application.
    /// </summary>
    public void Quit() => Ended = true;
}
