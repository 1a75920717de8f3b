/*
 * Connects to a vCenter, prints each virtual machine's name and power state, powers on the first
 * machine that is off, waits up to 60 seconds for its guest tools to run and prints its state
 * again; progress messages go to the console.
 */
using AM.Hypervisor.VMware.Vim;
using BraviDor.Data.Threading;
using BraviDor.Hypervisor.Entities;

var connection = new ConnectionInfo("https://vcenter.example/sdk", "admin", "Vmware1!") { IgnoreCertificateErrors = true };
var hypervisor = new VimHypervisor();
hypervisor.Connect(new Uri(connection.Server), connection.User, connection.Password, connection.IgnoreCertificateErrors);
var machines = await hypervisor.GetVirtualMachines();
machines.ForEach(machine => Console.WriteLine($"{machine.Name}: {machine.PowerState}"));
// First throws InvalidOperationException when no machine is powered off.
var name = machines.First(machine => machine.PowerState == VirtualMachinePowerState.PoweredOff).Name;
var progress = new ConsoleProgress();
await hypervisor.StartVirtualMachine(name, progress);
await hypervisor.WaitForVirtualMachineToBoot(name, 60, progress);
Console.WriteLine($"{name}: {(await hypervisor.GetVirtualMachine(name)).PowerState}");

class ConsoleProgress : IProgress<IProgressInfo>
{
	public void Report(IProgressInfo value) => Console.WriteLine(value.Message);
}
