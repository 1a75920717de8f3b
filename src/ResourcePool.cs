/*
 * Resource pool with an Id and a Name; it does not implement IViEntity.
 */
namespace BraviDor.Hypervisor.Entities;

public class ResourcePool
{
    public string Id { get; set; }
    public string Name { get; set; }
}
