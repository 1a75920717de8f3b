/*
 * Host node in a cluster, identified by an Id and a Name.
 */
namespace BraviDor.Hypervisor.Entities;

public class Host : IViEntity
{
	public string Name { get; set; }
	public string Id { get; set; }
}
