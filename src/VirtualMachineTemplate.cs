/*
 * Data-contract template reference that holds only its name.
 */
using System.Runtime.Serialization;

namespace BraviDor.Hypervisor.Entities;

[DataContract]
public class VirtualMachineTemplate
{
    [DataMember]
    public string Name { get; set; }
}
