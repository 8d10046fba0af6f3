// Stand-in for the maker's dependency injection library: registrations are collected in a
// Microsoft.Extensions.DependencyInjection service collection that the chassis hands to its host.
using Microsoft.Extensions.DependencyInjection;

namespace Braroro.Elvovia.Libs.DependencyInjection;

/// <summary>
/// Holds the registrations of a dependency factory.
/// </summary>
public abstract class DependencyFactoryBase
{
    public IServiceCollection Services { get; } = new ServiceCollection();

    /// <summary>
    /// Registers a single shared instance of TImplementation for TInterface.
    /// </summary>
    public void RegisterType<TInterface, TImplementation>()
        where TInterface : class
        where TImplementation : class, TInterface
    {
        Services.AddSingleton<TInterface, TImplementation>();
    }
}

/// <summary>
/// A factory built once, through T's protected constructor, then initialized.
/// </summary>
public abstract class DependencyFactoryBase<T> : DependencyFactoryBase where T : DependencyFactoryBase<T>
{
    private static readonly Lazy<T> instance = new(() =>
    {
        var factory = (T)Activator.CreateInstance(typeof(T), nonPublic: true)!;
        factory.OnInitialize();
        return factory;
    });

    public static T Instance => instance.Value;

    protected virtual void OnInitialize() { }
}
