// Stand-in for Microsoft.Maui.Controls.WebView: a browser without a screen. Once on a page, it loads its Source in the
// background with HttpClient, raising Navigating before each request and redirect hop, then Navigated; it keeps its history.
namespace Microsoft.Maui.Controls;

public enum WebNavigationResult { Success, Cancel, Timeout, Failure }

public class WebNavigatingEventArgs(string url) : EventArgs
{
    public string Url { get; } = url;
    public bool Cancel { get; set; }
}

public class WebNavigatedEventArgs(string url, WebNavigationResult result) : EventArgs
{
    public string Url { get; } = url;
    public WebNavigationResult Result { get; } = result;
}

public class WebView : View
{
    static readonly HttpClient http = new(new HttpClientHandler { AllowAutoRedirect = false }) { Timeout = TimeSpan.FromSeconds(15) };
    readonly List<string> history = new();
    int index = -1, load;
    string source;

    public event EventHandler<WebNavigatingEventArgs> Navigating;
    public event EventHandler<WebNavigatedEventArgs> Navigated;

    public string Source { get => source; set { source = value; Load(value, index + 1); } }
    // the address of the page shown
    public string Url => index < 0 ? null : history[index];
    public bool CanGoBack => index > 0;
    public void Reload() => Load(Url ?? source, Math.Max(index, 0));
    /// <summary>
    /// With no earlier page this throws an index error here, while MAUI's GoBack does nothing.
    /// </summary>
    public void GoBack() => Load(history[index - 1], index - 1);

    // a web view starts loading once it is on a page
    protected override void OnParentSet() => Load(source, 0);

    void Load(string url, int at)
    {
        if (Parent == null || url == null) return;
        var current = Interlocked.Increment(ref load);
        if (!Ask(url)) return;
        Task.Run(async () =>
        {
            var result = WebNavigationResult.Success;
            try
            {
                for (var answer = await http.GetAsync(url); (int)answer.StatusCode / 100 == 3 && answer.Headers.Location != null; answer = await http.GetAsync(url))
                {
                    url = new Uri(new Uri(url), answer.Headers.Location).AbsoluteUri;
                    if (!Ask(url)) return;
                }
            }
            catch (Exception e)
            {
                result = e is TaskCanceledException ? WebNavigationResult.Timeout : WebNavigationResult.Failure;
            }
            if (current != load) return;
            if (result == WebNavigationResult.Success)
            {
                history.RemoveRange(at, history.Count - at);
                history.Add(url);
                index = at;
            }
            // Navigated is raised from a thread-pool thread here; MAUI raises it on the main
            // thread.
            Navigated?.Invoke(this, new WebNavigatedEventArgs(url, result));
        });
    }

    bool Ask(string url)
    {
        var e = new WebNavigatingEventArgs(url);
        Navigating?.Invoke(this, e);
        if (e.Cancel) Navigated?.Invoke(this, new WebNavigatedEventArgs(url, WebNavigationResult.Cancel));
        return !e.Cancel;
    }
}
