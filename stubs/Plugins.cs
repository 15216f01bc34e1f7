// Stand-in for the host program's assemblies: the plug-in types that src/ uses.
using System;

namespace Finkit.ManicTime.Shared.Plugins;

public class PluginAttribute : Attribute
{
}

public interface IServiceRegistry
{
    void RegisterInstance<T>(T instance);
}
