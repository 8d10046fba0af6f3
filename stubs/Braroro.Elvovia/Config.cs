// Stand-in for the maker's configuration abstractions: a config class is bound from the section
// its attribute names, through Microsoft.Extensions.Configuration.Binder.
using System.Reflection;
using Braroro.Elvovia.Libs.DependencyInjection;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Braroro.Elvovia.TC.Libs.Abstractions.Config;

/// <summary>
/// Names the configuration section a config class is bound from.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class ConfigSectionAttribute : Attribute
{
    public ConfigSectionAttribute(string name) => Name = name;

    public string Name { get; }
}

public static class ConfigRegistration
{
    /// <summary>
    /// Registers TConfig, bound from the section named by its ConfigSection attribute, as TInterface.
    /// </summary>
    public static void RegisterConfig<TInterface, TConfig>(this DependencyFactoryBase factory)
        where TInterface : class
        where TConfig : class, TInterface, new()
    {
        var section = typeof(TConfig).GetCustomAttribute<ConfigSectionAttribute>()!.Name;
        factory.Services.AddSingleton<TInterface>(provider =>
            provider.GetRequiredService<IConfiguration>().GetSection(section).Get<TConfig>() ?? new TConfig());
    }
}
