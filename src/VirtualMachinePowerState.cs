namespace BraviDor.Hypervisor.Entities;

/// <summary>
/// Enumeration being wrapper with states of the VM.
/// </summary>
public enum VirtualMachinePowerState
{
    /// <summary>
    /// Unknown is explicitly -1, so default(VirtualMachinePowerState) is PoweredOff at 0 rather
    /// than Unknown.
    /// </summary>
    Unknown = -1,
    PoweredOff,
    PoweredOn,
    Suspended
}
