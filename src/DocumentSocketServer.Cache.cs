/*
 * Removes expired entries from both document caches, skipping any cache that is null.
 */
namespace Plugins.Socket
{
    public partial class DocumentSocketServer
    {
        private void CacheCleanupTimer()
        {
            DocumentCacheById?.RemoveExpired();
            DocumentCacheByProcessName?.RemoveExpired();
        }
    }
}
