/*
 * Exception that records the URL of the server involved, alongside the usual message and optional
 * inner exception.
 */
using System;

namespace AM.Hypervisor.VMware.Vim;

public class HypervisorConnectionException : Exception
{
    /// <summary>
    /// Every constructor sets this, so a handler catching the exception can report which server was
    /// involved.
    /// </summary>
    public string ServerUrl { get; }

    public HypervisorConnectionException(string serverUrl)
    {
        ServerUrl = serverUrl;
    }

    public HypervisorConnectionException(string serverUrl, string message) : base(message)
    {
        ServerUrl = serverUrl;
    }

    public HypervisorConnectionException(string serverUrl, string message, Exception innerException) : base(message,
        innerException)
    {
        ServerUrl = serverUrl;
    }
}
