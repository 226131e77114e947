/*
 * Decides whether a UNC path names this machine: it resolves the path's host and matches each
 * address against loopback or this host's own addresses.
 */
using System;
using System.Net;

public class VideoContextHandler : VideoStreamHandler
{
    public bool IsPathLocalMachine(String path)
    {
        Uri pathUri = new Uri(path);
        Boolean isLocal = false;
        // Only UNC paths are checked, so a drive-letter path such as C:\video returns false.
        if (pathUri.IsUnc)
        {
            IPAddress[] hostAddresses = Dns.GetHostAddresses(pathUri.Host);
            IPAddress[] localAddresses = Dns.GetHostAddresses(Dns.GetHostName());
            foreach (IPAddress hostAddress in hostAddresses)
            {
                if (IPAddress.IsLoopback(hostAddress))
                {
                    isLocal = true;
                    break;
                }
                foreach (IPAddress localAddress in localAddresses)
                {
                    if (hostAddress.Equals(localAddress))
                    {
                        isLocal = true;
                        break;
                    }
                }
                // The inner break only leaves the local-address loop, so this ends the outer loop
                // once a match is found.
                if (isLocal)
                    break;
            }
        }
        return isLocal;
    }
}
