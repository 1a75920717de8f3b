using System.Collections.Generic;

namespace BraviDor.Hypervisor.Entities;

/// <summary>
/// Bundle of the choices offered when creating a virtual machine, one list per kind, in the shape
/// IAMHypervisor.GetVirtualMachineDetails returns.
/// </summary>
public class VirtualMachineDetails
{
    /// <summary>
    /// Every list starts empty rather than null, so readers can enumerate each one without checking
    /// for null.
    /// </summary>
    public VirtualMachineDetails()
    {
        Hosts = new List<Host>();
        Networks = new List<NetworkInfo>();
        DataStores = new List<DataStore>();
        CreateFromOptions = new List<CreateFromOption>();
        GuestOperatingSystems = new List<GuestOperatingSystem>();
        Templates = new List<VirtualMachineTemplate>();
    }

    public List<Host> Hosts { get; set; }

    public List<NetworkInfo> Networks { get; set; }

    public List<DataStore> DataStores { get; set; }

    public List<CreateFromOption> CreateFromOptions { get; set; }

    public List<GuestOperatingSystem> GuestOperatingSystems { get; set; }

    public List<VirtualMachineTemplate> Templates { get; set; }
}
