using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket
{
    public class SocketDocumentRetreiver : ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking.IDocumentRetreiver
    {
        private DocumentSocketServer _server;

        public SocketDocumentRetreiver()
        {
            _server = new DocumentSocketServer();
        }
        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            var doc = Plugins.Socket.DocumentSocketServer.GetDocument(application.ProcessName, application.ProcessId);
            if (doc == null)
            {
                return null;
            }
            return doc;
        }
    }
}
