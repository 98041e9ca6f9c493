/*
 * Collects a client code, username and password, checks them against a server and moves to the
 * home route on success. InicialitzaValors fills the entries from SecureStorage and shows the
 * client field only when no client code is stored; ApplyQueryAttributes reruns it after a "RESET"
 * (which first clears the stored keys) or a "RETURN". Login checks that the three fields are
 * filled, then IsCredentialCorrectAsync and GetRedirectedUrl turn the server's HTTP status into an
 * AppResponse that decides between navigating, clearing fields and showing an alert.
 * ActualizarDatosSecureStorageAsync saves or removes the remembered values according to the
 * checkbox, after a successful login and on the back button. EstaTreballant is a bound busy flag
 * that is raised around the asynchronous work.
 */
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Core;
using MelnoVo.Models;
using MelnoVo.Platforms;
using System.ComponentModel;
using System.Text;
using System.Runtime.CompilerServices;
using static MelnoVo.Models.AppConstant;
using Xamarin.Essentials;
using System.Threading;

namespace MelnoVo.Views
{
    public partial class LoginPage : ContentPage, IQueryAttributable, INotifyPropertyChanged
    {
        string _resp;
        /// <summary>
        /// Holds the "r" value from the last Shell query and is read only by ApplyQueryAttributes;
        /// the local resp in Login is a separate variable.
        /// </summary>
        public string resp 
        { 
            set { 
                _resp = value;
            } 
            get 
            {
                return _resp;
            } 
        }

        bool _estaTreballant;
        /// <summary>
        /// The setter raises PropertyChanged so that XAML bindings on this page see busy changes;
        /// Login and the remember tap set it to true first and back to false in their finally
        /// blocks.
        /// </summary>
        public bool EstaTreballant 
        {
            get 
            {
                return _estaTreballant;
            }
            set 
            {
                _estaTreballant = value;
                OnPropertyChanged(nameof(EstaTreballant));
            }
        }

        public LoginPage()
        {
            // The binding context is set before InitializeComponent, so XAML bindings resolve
            // against the page from the start.
            this.BindingContext = this;
            InitializeComponent();

            Title = string.Empty;

            // The method is async void and is not awaited, so the entries are filled only once the
            // storage reads complete.
            InicialitzaValors();
        }

        async void InicialitzaValors()
        {
            try
            {
                // Only the exact stored string "true" checks the box; a missing key returns null
                // and leaves it unchecked.
                this.chkRecordar.IsChecked = (await SecureStorage.GetAsync("Recordar") == "true");
                this.Cliente.Text = await SecureStorage.GetAsync("Cliente");
                this.Username.Text = await SecureStorage.GetAsync("Username");
                this.Password.Text = await SecureStorage.GetAsync("Password");


            }
            catch (Exception)
            {
            }
            finally
            {
                // This runs in finally, so the layout follows the current client text even when a
                // storage read throws.
                if (!string.IsNullOrEmpty(this.Cliente.Text))
                {
                    this.MostrarCliente.IsVisible = false;
                }
                else
                {
                    this.MostrarCliente.IsVisible = true;
                }

                // With the client field shown, the top padding is 10; with it hidden, the top
                // padding is 50.
                this.Recordar.Padding = MostrarCliente.IsVisible ? new Thickness(50, 10, 50, 5) : new Thickness(50, 50, 50, 5);

                this.Separador.Padding = MostrarCliente.IsVisible ? new Thickness(26, 22, 26, 30) : new Thickness(26, 22, 26, 40);
                Thread.Sleep(500);
            }

        }

        /// <summary>
        /// Comprovem si tenim els permisos de lectura sobre l'emmagatzemament del mòbil
        /// </summary>
        /// <returns></returns>
        public async Task<PermissionStatus> CheckAndRequestStorageReadPermission()
        {
            PermissionStatus status;

            status = await Permissions.CheckStatusAsync<Permissions.StorageRead>();
            if (status == PermissionStatus.Granted)
                return status;

            // On iOS a Denied status is returned as it is, without asking again; other non-granted
            // states go on to a request.
            if (status == PermissionStatus.Denied && DeviceInfo.Platform == DevicePlatform.iOS)
            {
                return status;
            }

            Permissions.ShouldShowRationale<Permissions.StorageRead>();

            // The status returned here is whatever the request yields, which may still be Denied.
            status = await Permissions.RequestAsync<Permissions.StorageRead>();

            return status;
        }

        /// <summary>
        /// Saves the remembered values, then quits the app; returning true marks the back press as
        /// handled.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            Guardar();

            Thread.Sleep(500);

            Microsoft.Maui.Controls.Application.Current.Quit();
            return true;
        }

        private void Guardar()
        {
            // The storage writes run on a pool thread, and the caller blocks for at most 5000 ms;
            // if the wait times out, the caller continues anyway.
            Task.Run(async () =>
            {
                await ActualizarDatosSecureStorageAsync();
            }).Wait(5000);
        }

        /// <summary>
        /// Opens the password-recovery route. The client code must be filled in first, and it is
        /// stored before navigating.
        /// </summary>
        private async void TapGestureRecognizer_Tapped_For_Remember(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(Cliente.Text))
            {
                await DisplayAlert("Alerta", "Introduzca el código de cliente", "Ok");
                Cliente.Focus();
                return;
            }

            try
            {
                EstaTreballant = true;

                // Yields so that the busy state can render before the blocking sleep and the
                // storage write.
                await Task.Yield();
                Thread.Sleep(200);
                await SecureStorage.SetAsync("Cliente", Cliente.Text);


                // The client text is escaped in the path, so for example "a b" gives
                // ".../a%20b/app/recuperarpasswordapp.aspx"; the cliente route query below uses
                // the raw text.
                var myurl = $"{BaseUrl}/{Uri.EscapeDataString(Cliente.Text)}/app/recuperarpasswordapp.aspx";

                await Shell.Current.GoToAsync($"/resetpassword?cliente={Cliente.Text}", true, new Dictionary<string, object>() { { "url", myurl } });
            }
            catch (Exception)
            {
            }
            finally
            {
                EstaTreballant = false;
                await Task.Yield();
            }
        }

        private async void LoginButton_Clicked(object sender, EventArgs e)
        {
            this.HideKeyboard();
            await Login();
        }

        /// <summary>
        /// If any of the three fields is empty, the only effect is that the busy flag is toggled.
        /// </summary>
        private async Task Login()
        {
            EstaTreballant = true;
            await Task.Yield();
            try
            {
                if (!string.IsNullOrEmpty(Cliente.Text) && !string.IsNullOrEmpty(Username.Text) && !string.IsNullOrEmpty(Password.Text))
                {
                    var resp = await IsCredentialCorrectAsync(Username.Text, Password.Text);

                    // On success the values are saved before navigating, and home receives
                    // resp.url, which GetRedirectedUrl sets to the login request URL.
                    if (resp.Success == AppConstant.ResponseStatus.OK)
                    {
                        await ActualizarDatosSecureStorageAsync();
                        await Shell.Current.GoToAsync("//home?", true, new Dictionary<string, object>() { { "url", resp.url} });

                        return;                        
                    }

                    // An unknown client removes the stored and displayed client code and shows the
                    // field again; Thickness(10, 50) gives horizontal padding 10 and vertical
                    // padding 50.
                    if (resp.Success == AppConstant.ResponseStatus.CLIENTEKO)
                    {
                        Xamarin.Essentials.SecureStorage.Remove("Cliente");
                        Cliente.Text = string.Empty;
                        this.MostrarCliente.IsVisible = true;
                        this.Recordar.Padding = MostrarCliente.IsVisible ? new Thickness(10, 50) : new Thickness(50, 50);
                    }

                    // GetRedirectedUrl already clears these fields for a redirect to an error
                    // page; a plain 200 response is cleared only here.
                    if (resp.Success == AppConstant.ResponseStatus.DATOSKO)
                    {
                        Username.Text = string.Empty;
                        Password.Text = string.Empty;
                    }
                    // Every result other than OK reaches this alert; a null ErrorText shows the
                    // generic text, while an empty one, as set for KO, shows an empty message.
                    await DisplayAlert("Fallo de inicio", resp.ErrorText != null ? resp.ErrorText : "Error desconocido", "Ok");
                }
            }
            catch (Exception)
            {
                // Any exception during login deletes every SecureStorage entry, including the
                // remembered client and credentials.
                Xamarin.Essentials.SecureStorage.RemoveAll();
            }
            finally
            {
                EstaTreballant = false;
                await Task.Yield();
            }
        }

        private void HideKeyboard()
        {
            KeyboardHelper.HideKeyboard();
        }

        /// <summary>
        /// When the box is checked, only non-empty values overwrite stored ones; when it is
        /// unchecked, Recordar, Username and Password are removed but Cliente is kept.
        /// </summary>
        private async Task ActualizarDatosSecureStorageAsync()
        {
            // Recordar is written as "true" before the branch; the unchecked branch below removes
            // it again.
            await SecureStorage.SetAsync("Recordar", "true");

            if (chkRecordar.IsChecked)
            {
                await SecureStorage.SetAsync("Recordar", "true");

                if (!string.IsNullOrEmpty(this.Cliente.Text))
                {
                    await SecureStorage.SetAsync("Cliente", this.Cliente.Text);
                }

                if (!string.IsNullOrEmpty(this.Username.Text))
                {
                    await SecureStorage.SetAsync("Username", this.Username.Text);
                }

                if (!string.IsNullOrEmpty(this.Password.Text))
                {
                    await SecureStorage.SetAsync("Password", this.Password.Text);
                }
                MainThread.BeginInvokeOnMainThread(() => MostrarCliente.IsVisible = false);

            }
            else
            {
                SecureStorage.Remove("Recordar");
                SecureStorage.Remove("Username");
                SecureStorage.Remove("Password");
            }

            // This is queued on the main thread after the hide posted above, so when the box is
            // checked it sees the field hidden and uses Thickness(50, 50).
            MainThread.BeginInvokeOnMainThread(() => this.Recordar.Padding = MostrarCliente.IsVisible ? new Thickness(10, 50) : new Thickness(50, 50));
        }

        private void RecordarDatos(object sender, EventArgs e)
        {
            // A tap on the associated label toggles the checkbox.
            chkRecordar.IsChecked = !chkRecordar.IsChecked;
        }

        private async Task<AppResponse> IsCredentialCorrectAsync(string username, string password)
        {

            // The encoded values are read from the entries, not from the parameters. For example,
            // "ab" encodes to "YWI=" and is escaped to "YWI%3D" in the query.
            string textBase64Username = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(this.Username.Text));
            string textBase64Password = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(this.Password.Text));
            var resposta = new AppResponse();
            try
            {
                resposta = await GetRedirectedUrl($"{BaseUrl}/{Uri.EscapeDataString(this.Cliente.Text)}/LoginApp.aspx?data1={Uri.EscapeDataString(textBase64Username)}&data2={Uri.EscapeDataString(textBase64Password)}");
            }
            catch (Exception)
            {
                // A failed request, such as a network error or a bad URI, becomes KO with an empty
                // ErrorText.
                resposta.Success = ResponseStatus.KO;
                resposta.ErrorText = string.Empty;
            }
            return resposta;
        }

        public async Task<AppResponse> GetRedirectedUrl(string url)
        {
            // Redirects are not followed, so a 302 and its Location header reach the checks below.
            var httpClientHandler = new HttpClientHandler
            {
                AllowAutoRedirect = false,
            };
            AppResponse appResponse = new AppResponse();
            appResponse.Success = ResponseStatus.KO;
            appResponse.ErrorText = string.Empty;

            string redirectedUrl = null;
            Uri uri = new Uri(url);
            using (HttpClient client = new HttpClient(httpClientHandler))
            {
                using (var response = await client.GetAsync(uri))
                {
                    using (response.Content)
                    {
                        // For a 302, the Location is lowercased and checked for three page names;
                        // for example, "/X/Error.aspx" contains "error.aspx" and gives DATOSKO,
                        // and any other location gives OK.
                        if (response.StatusCode == System.Net.HttpStatusCode.Found)
                        {
                            var respHeader = response.Headers;
                            if (respHeader != null && respHeader.Location != null)
                            {
                                redirectedUrl = respHeader.Location.IsAbsoluteUri
                                        ? respHeader.Location.AbsoluteUri
                                        : respHeader.Location.OriginalString;
                            }

                            redirectedUrl = redirectedUrl.ToLower();

                            if (redirectedUrl.Contains("datosincorrectos.aspx") || redirectedUrl.Contains("error.aspx") || redirectedUrl.Contains("login.aspx"))
                            {
                                // These entries are cleared here, after the awaited request, on
                                // the caller's context.
                                Username.Text = string.Empty;
                                Password.Text = string.Empty;

                                appResponse.Success = ResponseStatus.DATOSKO;
                                appResponse.ErrorText = "Identificador o contraseña incorrectos. Solicite datos de acceso a RRHH.";
                                return appResponse;
                            }

                            appResponse.Success = ResponseStatus.OK;
                            appResponse.ErrorText = string.Empty;

                            // The URL stored is the original request URL, not the Location target.
                            appResponse.url = url;

                            return appResponse;
                        }

                        // A 404 means the client path does not exist.
                        if (response.StatusCode == System.Net.HttpStatusCode.NotFound)
                        {
                            appResponse.Success = ResponseStatus.CLIENTEKO;
                            appResponse.ErrorText = "Cliente incorrecto. Solicite datos de acceso a RRHH.";
                            return appResponse;
                        }

                        // A 200 without a redirect is treated as wrong credentials.
                        if (response.StatusCode == System.Net.HttpStatusCode.OK)
                        {
                            appResponse.Success = ResponseStatus.DATOSKO;
                            appResponse.ErrorText = "Identificador o contraseña incorrectos. Solicite datos de acceso a RRHH.";
                            return appResponse;

                        }
                    }
                }
            }

            // Any other status falls through as KO with an empty ErrorText.
            return appResponse;
        }

        public void ApplyQueryAttributes(IDictionary<string, object> query)
        {
            // The "r" key is read with the indexer, so it must be present in every query sent to
            // this page.
            this.resp = query["r"] as string;

            // RESET removes all four keys before reloading, so the entries come back empty and the
            // client field is shown.
            if (resp == "RESET")
            {
                SecureStorage.Remove("Recordar");
                SecureStorage.Remove("Username");
                SecureStorage.Remove("Password");
                SecureStorage.Remove("Cliente");
                this.InicialitzaValors();
                return;
            }

            // RETURN reloads from storage without clearing it; any other value does nothing.
            if (resp == "RETURN")
            {
                this.InicialitzaValors();
            }
        }
    }
}
