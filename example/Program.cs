/*
 * Runs the plug-in from the console. ServiceRegistry is handed to PluginRegistrator, which
 * registers its services in it. The loop then reads lines of the form "name id" and asks the
 * registered IDocumentRetreiver and IApplicationStatusProvider about that process. For each line
 * it prints the document's fields, or "no document", followed by the status.
 */
using System;
using System.Collections.Generic;
using Finkit.ManicTime.Shared.Plugins;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Plugins.Socket;

namespace Example;

// Does the host's part: keeps what the plug-in registers and asks it about the active process.
public class ServiceRegistry : IServiceRegistry
{
    /// <summary>
    /// Entries are keyed by the type argument T given at registration, not by the instance's
    /// runtime type. Registering under the same T again replaces the earlier instance.
    /// </summary>
    private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

    public void RegisterInstance<T>(T instance)
    {
        _instances[typeof(T)] = instance;
    }

    public T Get<T>()
    {
        // Throws KeyNotFoundException when nothing was registered under T.
        return (T)_instances[typeof(T)];
    }
}

public static class Program
{
    public static void Main()
    {
        var registry = new ServiceRegistry();
        new PluginRegistrator(registry);
        Console.WriteLine($"Listening on ws://localhost:{WebSocketPluginSettings.SocketPort}/; type lines 'processName processId'.");

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                continue;
            // "chrome 101" gives id 101. "chrome" alone, or "chrome abc", gives a null id, so the
            // lookup has only the name to go on.
            int? processId = parts.Length > 1 && int.TryParse(parts[1], out var id) ? id : null;
            var document = registry.Get<IDocumentRetreiver>().GetDocument(new ApplicationInfo { ProcessName = parts[0], ProcessId = processId });
            var status = registry.Get<IApplicationStatusProvider>().GetApplicationStatus(new ActiveProcess { ProcessName = parts[0], ProcessId = processId }, IntPtr.Zero);
            Console.WriteLine(document == null
                ? $"no document; status {status}"
                : $"{document.DocumentType} | {document.DocumentGroupName} | {document.DocumentName} | {document.Title}; status {status}");
        }
    }
}
