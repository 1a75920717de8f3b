namespace BraviDor.Hypervisor.Entities;

/// <summary>
/// IViEntity interface with Id and Name properties (Id of the object and Name of the object)
/// </summary>
public interface IViEntity
{
	/// <summary>
	/// Cluster, DataCenter, DataStore and Host implement this interface, so they can be handled
	/// generically by Id and Name.
	/// </summary>
	string Id { get; set; }
	string Name { get; set; }
}
