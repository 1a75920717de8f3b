/*
 * Network choice with its identifier, name and VLAN number.
 */
namespace BraviDor.Hypervisor.Entities;

public class NetworkInfo
{
    public string Uid { get; set; }
    public string Name { get; set; }
    public int VLanId { get; set; }
}
