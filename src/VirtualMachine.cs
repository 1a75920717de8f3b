/*
 * Virtual machine summary. New instances have one CPU, an empty name and IP, and PowerState
 * PoweredOff, the enum's zero value.
 */
namespace BraviDor.Hypervisor.Entities;

public class VirtualMachine
{
	public string Id { get; set; }

	public string Name { get; set; }

	public VirtualMachinePowerState PowerState { get; set; }

	public long Memory { get; set; }

	public int CpuCount { get; set; }

	public string IpAddress { get; set; }


	public VirtualMachine()
	{
		CpuCount = 1;
		IpAddress = string.Empty;
		Name = string.Empty;
	}
}
