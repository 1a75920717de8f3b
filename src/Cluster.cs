/*
 * Cluster node holding its hosts and virtual machines; both lists start empty, so callers can add
 * to them directly.
 */
using System.Collections.Generic;

namespace BraviDor.Hypervisor.Entities;

public class Cluster : IViEntity
{
	public string Name { get; set; }
	public string Id { get; set; }

	public Cluster()
	{
		Hosts = new();
		VirtualMachines = new();
	}

	public List<Host> Hosts { get; set; }
	public List<VirtualMachine> VirtualMachines { get; set; }
}
