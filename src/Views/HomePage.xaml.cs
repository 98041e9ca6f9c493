/*
 * Shows the page whose address arrives as the "url" navigation query in a newly built WebView,
 * with a spinner bound to EstaTreballant while pages load. Some page addresses, a back press with
 * no history and failed loads send the app to the login route instead. wv exists only after
 * ApplyQueryAttributes has run.
 */
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Core;
using System.ComponentModel;

namespace MelnoVo.Views;

public partial class HomePage : ContentPage, IQueryAttributable, INotifyPropertyChanged
{
    private int count;

    private string _url;
    public string url
    {
        get => _url;
        set => _url = value;
    }


    private bool _estaTreballant = true;

    public bool EstaTreballant
    {
        get => _estaTreballant;
        set
        {
            _estaTreballant = value;
            OnPropertyChanged("EstaTreballant");
        }
    }

    WebView wv;

    public HomePage()
	{
        // Makes the spinner's "EstaTreballant" bindings resolve against this page, whose setter
        // raises the change notification.
        BindingContext = this;
        EstaTreballant = true;
        InitializeComponent();

	}

    protected override bool OnBackButtonPressed()
    {
        // Throws if back is pressed before any query has created wv.
        if (wv.CanGoBack)
        {
           wv.GoBack();
           return true;
        }
        else
        {
            Shell.Current.GoToAsync("//login?r=RETURN");
            return true;
        }
    }
    public void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        EstaTreballant = true;
        // A missing "url" key throws; a non-string value gives null.
        url = query["url"] as string ;
        
        if (wv != null)
        {
            wv = null;
        }
        // Each query builds a fresh WebView and Grid that replace the page content, so the
        // previous view is discarded.
        wv = new WebView();
        wv.Navigated += Webview_Navigated;
        wv.Navigating += Webview_Navigating;
        var grid = new Grid();
        contingut.Content = grid;
        wv.Source = url;
        wv.Reload();
        grid.Children.Add(wv);



        #region cercle
        var activityIndicator = new ActivityIndicator
        {
            IsRunning = true,
            IsVisible=true,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            Color = new Color(1, 152, 159),
        };
        activityIndicator.SetBinding(IsVisibleProperty, "EstaTreballant");
        activityIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "EstaTreballant");
        grid.Children.Add(activityIndicator);
        #endregion
    }


    void Webview_Navigating(object sender, WebNavigatingEventArgs e)
    {
        // Lower-casing lets the checks match "Logout.ASPX" as well as "logout.aspx".
        string url = e.Url.ToLower();
        EstaTreballant = true;
        if (url.Contains("resetuser.aspx"))
        {
            // Cancelling keeps the WebView from loading the page while Shell moves to login with
            // the reason RESET.
            Shell.Current.GoToAsync("//login?r=RESET");
            e.Cancel = true;
        }
        else if (url.Contains("logout.aspx") || url.Contains("error.aspx") || url.Contains("datosincorrectos.aspx") || url.Contains("login.aspx"))
        {
            Shell.Current.GoToAsync("//login?r=RETURN");
            e.Cancel = true;
        }
    }



    void Webview_Navigated(object sender, WebNavigatedEventArgs e)
    {
        string url = e.Url.ToLower();

        switch (e.Result)
        {
            case WebNavigationResult.Success:
            // A cancelled navigation also hides the spinner.
            case WebNavigationResult.Cancel:
                EstaTreballant = false;
                break;

            case WebNavigationResult.Timeout:
            case WebNavigationResult.Failure:
                // The route change is not awaited, so the spinner is cleared straight away.
                Shell.Current.GoToAsync("//login?r=RETURN");
                EstaTreballant = false;
                break;

            default:
                break;
        }

       
    }

}
