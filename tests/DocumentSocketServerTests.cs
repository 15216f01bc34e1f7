/*
 * Tests the plug-in end to end over a real WebSocket. Static initializers set the port and a short
 * cache lifetime, start the plug-in and open one client. Each test sends BrowserMessage JSON,
 * waits until the matching static cache holds it, then queries the registered services. Since the
 * caches persist across tests, each test uses its own process ids.
 */
using System;
using System.Diagnostics;
using System.Threading;
using Example;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json;
using WebSocketSharp;
using Xunit;

namespace Plugins.Socket.Tests;

// One server for the whole run: it binds its port once per process and the caches are static.
public class DocumentSocketServerTests
{
    /// <summary>
    /// Static initializers run in textual order, so the port is set and the plug-in started before
    /// Connect reads SocketPort. Swapping these two fields would connect to the default port.
    /// </summary>
    private static readonly ServiceRegistry Registry = StartPlugin();
    private static readonly WebSocket Client = Connect();

    private static ServiceRegistry StartPlugin()
    {
        WebSocketPluginSettings.SocketPort = 18765;
        // Set before the registrator is created so that the plug-in starts with them. The expiry
        // test reads 0.05 as minutes, which is 3 seconds.
        WebSocketPluginSettings.CacheLifetime = 0.05;
        var registry = new ServiceRegistry();
        new PluginRegistrator(registry);
        return registry;
    }

    private static WebSocket Connect()
    {
        var client = new WebSocket($"ws://127.0.0.1:{WebSocketPluginSettings.SocketPort}/");
        client.Connect();
        return client;
    }

    private static DocumentInfo GetDocument(string processName, int? processId)
    {
        return Registry.Get<IDocumentRetreiver>().GetDocument(new ApplicationInfo { ProcessName = processName, ProcessId = processId });
    }

    private static ApplicationStatus? GetStatus(string processName, int? processId)
    {
        return Registry.Get<IApplicationStatusProvider>().GetApplicationStatus(new ActiveProcess { ProcessName = processName, ProcessId = processId }, IntPtr.Zero);
    }

    // Sends the message and waits until the server has stored it.
    private static void Send(BrowserMessage message)
    {
        // Picks the cache the message should land in: the id cache when ProcessId is set,
        // otherwise the name cache under the lower-cased name, which must then be non-null.
        var stored = message.ProcessId.HasValue
            ? (Func<BrowserMessage>)(() => DocumentSocketServer.DocumentCacheById.GetValueOrDefault(message.ProcessId))
            : () => DocumentSocketServer.DocumentCacheByProcessName.GetValueOrDefault(message.ProcessName.ToLower());
        var before = stored();
        Client.Send(JsonConvert.SerializeObject(message));
        var watch = Stopwatch.StartNew();
        // Polls every 10 ms for up to 5 s. The comparison is by reference, so the wait ends once
        // the cached object differs from the earlier one, and the assert fails if none arrives.
        while (stored() == before && watch.ElapsedMilliseconds < 5000)
            Thread.Sleep(10);
        Assert.NotSame(before, stored());
    }

    [Fact]
    public void UrlMessageGivesUrlDocumentAndActive()
    {
        Send(new BrowserMessage { ProcessId = 101, Url = "https://example.com/page?q=1", Title = "Example", IsPrivate = false });

        // The lookup is by id 101, so the name "chrome" plays no part. The expected group is the
        // URL's host, and the name is the whole URL.
        var document = GetDocument("chrome", 101);
        Assert.Equal("Url", document.DocumentType);
        Assert.Equal("example.com", document.DocumentGroupName);
        Assert.Equal("https://example.com/page?q=1", document.DocumentName);
        Assert.Equal("Example", document.Title);
        Assert.Equal(ApplicationStatus.Active, GetStatus("chrome", 101));
    }

    [Fact]
    public void MessageIsFoundByIdThenByProcessNameInAnyCase()
    {
        Send(new BrowserMessage { ProcessId = 201, Url = "https://by-id.example/", IsPrivate = false });
        Send(new BrowserMessage { ProcessName = "Opera", Url = "https://by-name.example/", IsPrivate = false });

        Assert.Equal("by-id.example", GetDocument("opera", 201).DocumentGroupName);
        // Id 202 was never sent, so the lookup falls back to the name, which matches in any case.
        // A null id also finds the entry by name.
        Assert.Equal("by-name.example", GetDocument("OPERA", 202).DocumentGroupName);
        Assert.Equal("by-name.example", GetDocument("opera", null).DocumentGroupName);
        Assert.Null(GetDocument("notepad", 203));
        Assert.Equal(ApplicationStatus.ActiveNotPublic, GetStatus("notepad", 203));
    }

    [Fact]
    public void DocumentKindsAndPrivacy()
    {
        Send(new BrowserMessage { ProcessId = 301, DocumentType = "File", Document = "/home/user/report.txt", IsPrivate = true });
        Send(new BrowserMessage { ProcessId = 302, DocumentType = "Mail", DocumentName = "Inbox", DocumentGroup = "Work", IsPrivate = false });
        Send(new BrowserMessage { ProcessId = 303, Url = "not a url", IsPrivate = false });

        var file = GetDocument("editor", 301);
        Assert.Equal("File", file.DocumentType);
        Assert.Equal("/home/user/report.txt", file.DocumentName);
        // A file's group is its file name taken from the path, and IsPrivate true gives
        // ActiveNotPublic.
        Assert.Equal("report.txt", file.DocumentGroupName);
        Assert.Equal(ApplicationStatus.ActiveNotPublic, GetStatus("editor", 301));
        var mail = GetDocument("mail", 302);
        Assert.Equal("Inbox", mail.DocumentName);
        Assert.Equal("Work", mail.DocumentGroupName);
        // A Url that cannot be read as a URL yields no document.
        Assert.Null(GetDocument("browser", 303));
    }

    [Fact]
    public void MessageOlderThanCacheLifetimeGivesNoDocument()
    {
        Send(new BrowserMessage { ProcessId = 401, Url = "https://old.example/", IsPrivate = false });
        Assert.NotNull(GetDocument("browser", 401));

        // Sleeps past the lifetime with half a second to spare, after which the entry must no
        // longer be returned.
        Thread.Sleep(TimeSpan.FromMinutes(WebSocketPluginSettings.CacheLifetime) + TimeSpan.FromSeconds(0.5));
        Assert.Null(GetDocument("browser", 401));
    }
}
