/*
 * Virtual disk location split into data store, folder and file name, plus the full name.
 */
namespace BraviDor.Hypervisor.Entities;

public class VirtualDiskInfo
{
    public string DataStore { get; set; }
    public string FolderPath { get; set; }
    public string FileName { get; set; }
    public string FullName { get; set; }
}
