/*
 * Choice of entry kinds for data store listings; All is the default value.
 */
namespace BraviDor.Hypervisor.Entities;

public enum DataStoreFileTypeFilter
{
    All,
    Directory,
    File
}
