/*
 * Kind of node in a DataStoreFile tree, with Root at the top.
 */
namespace BraviDor.Hypervisor.Entities;

public enum DataStoreFileType
{
    Root,
    Directory,
    File
}
