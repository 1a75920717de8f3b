/*
 * Tree node for a data store entry; Children is not initialized, so it stays null until assigned.
 */
using System.Collections.Generic;

namespace BraviDor.Hypervisor.Entities;

public class DataStoreFile
{
    public string Name { get; set; }
    public string DataStorePath { get; set; }

    public List<DataStoreFile> Children { get; set; }
    public DataStoreFileType FileType { get; set; }
}
