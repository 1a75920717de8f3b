using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using BraviDor.Data.Threading;

namespace BraviDor.Hypervisor.Entities;

/// <summary>
///     Interface for communicating with VMware
/// </summary>
public interface IAMHypervisor
{
    /// <summary>
    ///     VI Server connection.
    /// </summary>
    /// <param name="serverUri">Url to VSphere SDK API</param>
    /// <param name="user">Username in the form WINDOWSDOMAIN\USER</param>
    /// <param name="password">Password</param>
    /// <param name="ignoreCertificateErrors">Boolean flag whether to ignore SSL cert. errors</param>
    void Connect(Uri serverUri, string user, string password, bool ignoreCertificateErrors);

    /// <summary>
    ///     VI Server connection
    /// </summary>
    /// <param name="serverUri">Url to VSphere SDK API</param>
    /// <param name="user">Username in the form WINDOWSDOMAIN\USER</param>
    /// <param name="password">Password</param>
    void Connect(Uri serverUri, string user, string password);

    /// <summary>
    ///     VI Server connection
    /// </summary>
    /// <param name="serverUri">Url to VSphere SDK API</param>
    /// <param name="user">Username in the form WINDOWSDOMAIN\USER</param>
    /// <param name="password">Password</param>
    Task Connect(Uri serverUri, string user, string password, IProgress<IProgressInfo> progress);
    /// <summary>
    ///     Get Virtual Machine details
    /// </summary>
    /// <param name="dataStorePath">Virtual Machine Data Store Path</param>
    Task<VirtualMachineDetails> GetVirtualMachineDetails(string dataStorePath);

    /// <summary>
    /// Get Virtual Machines
    /// </summary>
    Task<List<VirtualMachine>> GetVirtualMachines();

    /// <summary>
    /// Get Hosts 
    /// </summary>
    Task<List<Host>> GetHosts();

    /// <summary>
    /// Get Data Stores
    /// </summary>
    Task<List<DataStore>> GetDataStores();

    /// <summary>
    /// Get Networks
    /// </summary>
    Task<List<NetworkInfo>> GetNetworks();

    /// <summary>
    /// Get Create From Options
    /// </summary>
    List<CreateFromOption> GetCreateFromOptions();

    /// <summary>
    /// Get Virtual Disks
    /// </summary>
    Task<List<VirtualDiskInfo>> GetVirtualDisks(string dataStorePath);

    /// <summary>
    /// Get Guest Operating Systems
    /// </summary>
    List<GuestOperatingSystem> GetGuestOperatingSystems();

    /// <summary>
    /// Get Templates
    /// </summary>
    Task<List<VirtualMachineTemplate>> GetTemplates();

    /// <summary>
    /// Get Data Centers
    /// </summary>
    Task<List<DataCenter>> GetDataCenters();

    /// <summary>
    /// Get Clusters
    /// </summary>
    Task<List<Cluster>> GetClusters();

    /// <summary>
    /// Creates a VM in the vCenter
    /// </summary>
    /// <param name="virtualMachineInfo">VM to create</param>
    Task CreateVirtualMachine(VirtualMachineInfo virtualMachineInfo, string imageLocation, IProgress<IProgressInfo> progress);

    /// <summary>
    /// Creates virtual machine from the template
    /// </summary>
    Task CreateVirtualMachineFromTemplate(VirtualMachineInfo virtualMachineInfo, IProgress<IProgressInfo> progress);

    /// <summary>
    /// Creates a VM Snapshot in the VM
    /// </summary>
    /// <param name="vmName">VM Name</param>
    /// <param name="snapshotName">Snapshot's name</param>
    Task CreateVirtualMachineSnapshot(string vmName, string snapshotName, IProgress<IProgressInfo> progress);

    /// <summary>
    /// No doc comment states the unit of timeout; check the implementation before passing a value,
    /// since seconds and milliseconds would differ a thousandfold.
    /// </summary>
    Task WaitForVirtualMachineToBoot(string name, int timeout, IProgress<IProgressInfo> progress);

    /// <summary>
    /// Reset a VM by its name
    /// </summary>
    /// <param name="name">Name of the VM</param>
    /// <returns>Task</returns>
    Task ResetVirtualMachine(string name, IProgress<IProgressInfo> progress);

    /// <summary>
    /// Start a VM by its name
    /// </summary>
    /// <param name="name">Name of the VM</param>
    /// <returns>Task</returns>
    Task StartVirtualMachine(string name, IProgress<IProgressInfo> progress);

    /// <summary>
    /// Stop a VM by its name
    /// </summary>
    /// <param name="name">Name of the VM</param>
    /// <param name="force">Force stop the VM</param>
    /// <returns>Task</returns>
    Task StopVirtualMachine(string name, bool force, IProgress<IProgressInfo> progress);

    /// <summary>
    /// Restart a VM by its name
    /// </summary>
    /// <param name="name">Name of the VM</param>
    /// <returns>Task</returns>
    Task RestartVirtualMachine(string name, IProgress<IProgressInfo> progress);

    /// <summary>
    /// Delete VM by its name
    /// </summary>
    Task DeleteVirtualMachine(string name, bool deletePermanently, IProgress<IProgressInfo> progress);

    /// <summary>
    /// Detach Virtual Disks
    /// </summary>
    Task DetachVirtualDisks(string virtualMachineName, IProgress<IProgressInfo> progress);

    /// <summary>
    /// Move Virtual Disk
    /// </summary>
    Task<string> MoveVirtualDisk(string vmName, string dataStoreName, string destinationPath, IProgress<IProgressInfo> progress);

    /// <summary>
    /// Copy Virtual Disk
    /// </summary>
    Task CopyVirtualDisk(VirtualMachineInfo virtualMachineInfo, string destinationPath, IProgress<IProgressInfo> progress);

    /// <summary>
    /// Throwing versus returning null for a missing VM is decided by the implementation; the
    /// overload below makes that choice explicit, so prefer it when the caller must know.
    /// </summary>
    Task<VirtualMachine> GetVirtualMachine(string name);

    /// <summary>
    /// ServerId and ServerRootUrl describe the current connection, so read them only after one of
    /// the Connect overloads has run.
    /// </summary>
    string ServerId { get; }

    string ServerRootUrl { get; }

    /// <summary>
    /// When throwIfVmDoesNotExist is true, callers should expect a failure for an unknown name
    /// rather than a result to null-check.
    /// </summary>
    Task<VirtualMachine> GetVirtualMachine(string name, bool throwIfVmDoesNotExist);
    Task ConvertVirtualMachineToTemplate(string vmName);
}
