/*
 * Data store identified by an Id and a Name, like any IViEntity.
 */
namespace BraviDor.Hypervisor.Entities;

public class DataStore : IViEntity
{
    public string Id { get; set; }
    public string Name { get; set; }
}
