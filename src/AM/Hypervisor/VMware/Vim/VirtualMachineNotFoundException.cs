/*
 * Exception that records the computer name that was looked up. Its three constructors match the
 * standard Exception ones, and each also stores that name.
 */
using System;

namespace AM.Hypervisor.VMware.Vim;

public class VirtualMachineNotFoundException : Exception
{
    /// <summary>
    /// Private, so only code inside this class can read it.
    /// </summary>
    private string ComputerName { get; }

    public VirtualMachineNotFoundException(string computerName)
    {
        ComputerName = computerName;
    }

    public VirtualMachineNotFoundException(string computerName, string message) : base(message)
    {
        ComputerName = computerName;
    }

    public VirtualMachineNotFoundException(string computerName, string message, Exception innerException) : base(
        message, innerException)
    {
        ComputerName = computerName;
    }
}
