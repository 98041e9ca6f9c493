// Stand-in for MAUI's hosting: the builder keeps how to create the app, and the host creates it.
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.Hosting;

public sealed class MauiApp(Func<Application> create)
{
    public static MauiAppBuilder CreateBuilder() => new();
    // what the platform host does at start: creates the app
    public Application CreateApplication() => create();
}

public sealed class MauiAppBuilder
{
    Func<Application> create;

    public MauiAppBuilder UseMauiApp<TApp>() where TApp : Application, new()
    {
        create = () => new TApp();
        return this;
    }

    public MauiApp Build() => new(create);
}
