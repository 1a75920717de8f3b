/*
 * Task record naming the virtual machine that an operation targets.
 */
namespace BraviDor.Hypervisor.Entities;

public class VirtualMachineAction : VirtualMachineTask
{
    public string VmName { get; set; }
}
