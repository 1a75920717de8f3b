/*
 * Data center node; its cluster list starts empty, ready to be filled.
 */
using System.Collections.Generic;

namespace BraviDor.Hypervisor.Entities;

public class DataCenter : IViEntity
{
	public string Name { get; set; }
	public string Id { get; set; }

	public DataCenter()
	{
		Clusters = new();
	}

	public List<Cluster> Clusters { get; set; }
}
