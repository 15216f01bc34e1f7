/*
 * Answers document queries by looking up the application's process name and id in the socket
 * caches; constructing it starts the WebSocket server and creates those caches.
 */
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket
{
    public class SocketDocumentRetreiver : IDocumentRetreiver
    {
        private DocumentSocketServer _server;

        public SocketDocumentRetreiver()
        {
            _server = new DocumentSocketServer();
        }
        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            return DocumentSocketServer.GetDocument(application.ProcessName, application.ProcessId);
        }
    }
}
