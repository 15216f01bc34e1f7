/*
 * Reports a process as ActiveNotPublic when the socket cache marks it private or has no message
 * for it, and as Active otherwise.
 */
using System;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket;

public class SocketStatusProvider : IApplicationStatusProvider
{
    public ApplicationStatus? GetApplicationStatus(ActiveProcess process, IntPtr windowHandle)
    {
        var isPrivate = DocumentSocketServer.IsPrivate(process.ProcessName, process.ProcessId);
        return isPrivate ? ApplicationStatus.ActiveNotPublic : ApplicationStatus.Active;
    }
}
