/*
 * Request to create a virtual machine: the task ids inherited from VirtualMachineTask, plus name,
 * placement, guest OS, CPU and memory settings.
 */
namespace BraviDor.Hypervisor.Entities;

public class VirtualMachineInfo : VirtualMachineTask
{
    public VirtualMachineInfo()
    {
        // Template is never null after construction, but its Name stays null until it is set.
        Template = new VirtualMachineTemplate();
    }

    public string Name { get; set; }
    public string CreateFromOptionName { get; set; }
    public string VirtualDiskName { get; set; }
    public string GuestOperatingSystemName { get; set; }
    /// <summary>
    /// Defaults to Bios, the enum's zero value, and is set separately from IsEfiBootEnabled.
    /// </summary>
    public GuestOsFirmwareType GuestOperatingSystemFirmware { get; set; }
    public bool IsEfiBootEnabled { get; set; }
    public VirtualMachineTemplate Template { get; set; }
    public string Host { get; set; }
    public string NetworkName { get; set; }
    public string DataStoreName { get; set; }
    public int CpuNum { get; set; }
    public int MemoryMb { get; set; }
}
