/*
 * Runs a WebSocket server that takes JSON messages from browser clients, stores each one in an
 * in-memory cache keyed by process id or by lowercased process name, and answers tracker queries
 * from those caches. The constructor must run first, because it creates both static caches and
 * starts the server. DocumentExtension receives each message and writes it into a cache.
 * GetDocument and IsPrivate read the caches through GetPluginMessage, which tries the id cache
 * before the name cache. GetDocument turns a message into a DocumentInfo and derives a missing
 * name or group from the document type.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.Helpers;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Newtonsoft.Json;
using WebSocketSharp.Server;

namespace Plugins.Socket
{
    public partial class DocumentSocketServer
    {
        /// <summary>
        /// These are static so the socket behaviour and the static lookups share them, and they
        /// stay null until a DocumentSocketServer is constructed.
        /// </summary>
        public static LruCache<int?, BrowserMessage>? DocumentCacheById { get; private set; }
        public static LruCache<string, BrowserMessage>? DocumentCacheByProcessName { get; private set; }
        private int _port;
        private WebSocketServer _server;
        /// <summary>
        /// Lookups lowercase the process name before they consult this map, and a name with no
        /// entry is used, lowercased, as it is.
        /// </summary>
        public static Dictionary<String, String> _mapProcessNames = new Dictionary<String, String> {
            {"firefox", "firefox"},
            {"Firefox", "firefox"},
            {"FIREFOX", "firefox"},
            {"FIREFOX.exe", "firefox"}
        };
        public DocumentSocketServer()
        {
            _port = WebSocketPluginSettings.SocketPort;
            DocumentCacheById = new LruCache<int?, BrowserMessage>(null, TimeSpan.FromMinutes(WebSocketPluginSettings.CacheLifetime));
            this.CacheCleanupTimer();
            DocumentCacheByProcessName = new LruCache<string, BrowserMessage>(null, TimeSpan.FromMinutes(WebSocketPluginSettings.CacheLifetime));
            // Both caches exist before the server starts, so the first incoming message already
            // has a cache to go into.
            _server = new WebSocketServer(_port);
            _server.AddWebSocketService<DocumentExtension>("/");
            _server.Start();

            // The timer repeats every 5000 ms because AutoReset is true, and each tick runs the
            // parameterless CacheCleanupTimer overload.
            Timer timer = new Timer();
            timer.AutoReset = true;
            timer.Interval = 5000;
            timer.Elapsed += CacheCleanupTimer;
            timer.Start();
        }
        public static DocumentInfo GetDocument(string processName, int? processId)
        {
            var output = DocumentSocketServer.GetPluginMessage(processName, processId);
            if (output == null)
            {
                return null;
            }
            return DocumentSocketServer.GetDocument(output);
        }
        /// <summary>
        /// A message with no document type is handled as a URL. Otherwise an explicit DocumentName
        /// or DocumentGroup is kept, and a missing one is derived. For example, type File with
        /// Document C:\docs\a.txt gives the name C:\docs\a.txt and the group a.txt. If the name is
        /// still null, the result is null.
        /// </summary>
        private static DocumentInfo GetDocument(BrowserMessage output)
        {
            var documentType = output.DocumentType;
            if (documentType == null)
            {
                return DocumentSocketServer.GetDocumentFromUrl(output);
            }


            var documentName = output.DocumentName ?? DocumentSocketServer.GetUrl(output.Document, documentType);
            if (documentName == null)
                return null;

            var documentGroup = output.DocumentGroup ?? DocumentSocketServer.GetDocumentGroupName(documentName, documentType);
            return new DocumentInfo()
            {
                DocumentGroupName = documentGroup,
                DocumentName = documentName,
                DocumentType = documentType,
                Title = output.Title
            };
        }

        /// <summary>
        /// This changes the given message so that its Url becomes the Document with type Url, then
        /// calls GetDocument again, which now takes the typed branch, so it recurses only once.
        /// </summary>
        private static DocumentInfo GetDocumentFromUrl(BrowserMessage output)
        {
            output.Document = output.Url;
            output.DocumentType = "Url";
            return DocumentSocketServer.GetDocument(output);
        }

        /// <summary>
        /// For Url documents the name is the URL extracted from the text, or null when none is
        /// found; other types use the document as it is.
        /// </summary>
        private static string GetUrl(string document, string documentType)
        {
            if (documentType == "Url")
            {
                return Finkit.ManicTime.Shared.Helpers.UrlHelper.ExtractUrl(document)?.ToString();
            }
            return document;
        }
        private static string GetDocumentGroupName(string documentName, string documentType)
        {
            if (documentType == "Url")
            {
                return Finkit.ManicTime.Shared.Helpers.UrlHelper.ExtractUrl(documentName)?.Host;
            }
            else if (documentType == "File")
            {
                return System.IO.Path.GetFileName(documentName);
            }
            return documentName;
        }

        /// <summary>
        /// The result defaults to private (true) both when no message is cached for the process and
        /// when the message leaves IsPrivate unset.
        /// </summary>
        public static bool IsPrivate(string processName, int? processId)
        {
            var output = DocumentSocketServer.GetPluginMessage(processName, processId);
            if (output != null)
            {
                if (output.IsPrivate == null)
                    return true;
                else
                    return output.IsPrivate.Value;
            }

            return true;
        }
        /// <summary>
        /// Returns null when both caches miss; processName must be non-null whenever the id lookup
        /// misses.
        /// </summary>
        private static BrowserMessage GetPluginMessage(string processName, int? processId)
        {
            var output = DocumentSocketServer.DocumentCacheById.GetValueOrDefault(processId);
            if (output == null)
            {
                output = DocumentSocketServer.DocumentCacheByProcessName.GetValueOrDefault(_mapProcessNames.GetValueOrDefault(processName.ToLower())?.ToLower() ?? processName.ToLower());
            }
            
            return output;
        }

        private void CacheCleanupTimer(object sender, ElapsedEventArgs e)
        {
            this.CacheCleanupTimer();
        }
    }

    public class DocumentExtension : WebSocketSharp.Server.WebSocketBehavior
    {
        public DocumentExtension()
        {
            // Tells websocket-sharp to ignore the extensions a client requests in its handshake.
            this.IgnoreExtensions = true;
        }
        protected override void OnMessage(WebSocketSharp.MessageEventArgs e)
        {
            // A later message with the same id or name overwrites the earlier one. Names are
            // lowercased to match the lowercased lookup in GetPluginMessage.
            var browserMessage = JsonConvert.DeserializeObject<BrowserMessage>(e.Data);
            if(browserMessage.ProcessId.HasValue){
                DocumentSocketServer.DocumentCacheById[browserMessage.ProcessId.Value] = browserMessage;
            }else{
                DocumentSocketServer.DocumentCacheByProcessName[browserMessage.ProcessName.ToLower()] = browserMessage;
            }
        }

        protected override void OnOpen()
        {
        }

        protected override void OnClose(WebSocketSharp.CloseEventArgs e)
        {
        }

        protected override void OnError(WebSocketSharp.ErrorEventArgs e)
        {
        }
    }

    public class BrowserMessage
    {
        public string? ProcessName { get; set; }
        public int? ProcessId { get; set; }
        public string? Title { get; set; }
        public bool? IsPrivate { get; set; }
        public string? Url { get; set; }
        public string? DocumentType { get; set; }
        public string? Document { get; set; }
        public string? DocumentName { get; set; }
        public string? DocumentGroup { get; set; }
    }
}
