/*
 * Holds the WebSocket port and cache lifetime as mutable static settings, which the tests treat as
 * minutes.
 */
namespace Plugins.Socket;

public static class WebSocketPluginSettings
{
    public static int SocketPort { get; set; } = 8765;
    public static double CacheLifetime { get; set; } = 60;
}
