/*
 * Adapts a vSphere client to IAMHypervisor. Connect creates and logs in the client that every
 * other member uses, so it must run first. Queries find views by type with Find, or by exact name
 * with FindByName, and map them to the program's entities, mostly inside Task.Run. Each
 * single-machine operation goes through OnVirtualMachine. It reports one progress message, looks
 * the machine up by name, throws when the machine is missing and makes one client call on a pool
 * thread.
 */
using BraviDor.Data.Threading;
using BraviDor.Hypervisor.Entities;
using VMware.Vim;
using VimVirtualMachine = VMware.Vim.VirtualMachine;
using VirtualMachine = BraviDor.Hypervisor.Entities.VirtualMachine;
using VirtualMachinePowerState = BraviDor.Hypervisor.Entities.VirtualMachinePowerState;

namespace AM.Hypervisor.VMware.Vim;

/// <summary>
/// IAMHypervisor over VMware's vSphere API (VMware.Vim); connect before any other call.
/// </summary>
public class VimHypervisor : IAMHypervisor
{
	private VimClientImpl client;

	public string ServerId { get; private set; }
	public string ServerRootUrl { get; private set; }

	/// <summary>
	/// Any exception from connecting or logging in is rethrown as HypervisorConnectionException,
	/// holding the URL, the cause's message and the cause. ServerId and ServerRootUrl change only
	/// after both steps succeed.
	/// </summary>
	public void Connect(Uri serverUri, string user, string password, bool ignoreCertificateErrors)
	{
		client = new VimClientImpl { IgnoreServerCertificateErrors = ignoreCertificateErrors };
		try
		{
			client.Connect(serverUri.ToString());
			client.Login(user, password);
		}
		catch (Exception exception)
		{
			throw new HypervisorConnectionException(serverUri.ToString(), exception.Message, exception);
		}

		ServerId = client.ServiceContent.About.InstanceUuid;
		ServerRootUrl = serverUri.GetLeftPart(UriPartial.Authority);
	}

	public void Connect(Uri serverUri, string user, string password) => Connect(serverUri, user, password, false);

	/// <summary>
	/// Reports "Connecting to {serverUri}" and then connects on a pool thread without ignoring
	/// certificate errors. A connection failure therefore faults the returned task rather than
	/// throwing at the call.
	/// </summary>
	public Task Connect(Uri serverUri, string user, string password, IProgress<IProgressInfo> progress) =>
		Run(progress, $"Connecting to {serverUri}", () => Connect(serverUri, user, password));

	public async Task<VirtualMachineDetails> GetVirtualMachineDetails(string dataStorePath) => new()
	{
		Hosts = await GetHosts(), Networks = await GetNetworks(), DataStores = await GetDataStores(), CreateFromOptions = GetCreateFromOptions(),
		GuestOperatingSystems = GetGuestOperatingSystems(), Templates = await GetTemplates()
	};

	public Task<List<VirtualMachine>> GetVirtualMachines() => Task.Run(() => Machines().Select(ToVirtualMachine).ToList());

	public Task<List<Host>> GetHosts() => Task.Run(() => Find<HostSystem>().Select(ToHost).ToList());

	public Task<List<DataStore>> GetDataStores() => Task.Run(() => Find<Datastore>().Select(store => new DataStore { Id = store.MoRef.Value, Name = store.Name }).ToList());

	/// <summary>
	/// The VLAN id comes from the first port group, over the port groups of all hosts, whose name
	/// equals the network's name. It is 0 when none matches, and the hosts are queried again for
	/// each network.
	/// </summary>
	public Task<List<NetworkInfo>> GetNetworks() => Task.Run(() => Find<Network>().Select(network => new NetworkInfo
	{
		Uid = network.MoRef.Value, Name = network.Name,
		VLanId = Find<HostSystem>().SelectMany(host => host.Config.Network.Portgroup).FirstOrDefault(group => group.Spec.Name == network.Name)?.Spec.VlanId ?? 0
	}).ToList());

	public List<CreateFromOption> GetCreateFromOptions() => new() { CreateFromOption.Template, CreateFromOption.VirtualDisk };

	/// <summary>
	/// The datastore name in a path such as "[ds1] iso" selects the browser that searches that
	/// folder and its subfolders. Only names ending in ".vmdk", compared case-sensitively, are
	/// kept. Folder "[ds1] iso/" and file "ubuntu.vmdk" give FolderPath "iso" and FullName "[ds1]
	/// iso/ubuntu.vmdk".
	/// </summary>
	public Task<List<VirtualDiskInfo>> GetVirtualDisks(string dataStorePath) => Task.Run(() =>
	{
		var dataStore = new DataStorePath(dataStorePath).DataStore;
		var results = ((HostDatastoreBrowser)client.GetView(FindByName<Datastore>(dataStore).Browser, null)).SearchDatastoreSubFolders(dataStorePath, new());
		return results.SelectMany(result => result.File.Where(file => file.Path.EndsWith(".vmdk")).Select(file => new VirtualDiskInfo
		{
			DataStore = dataStore, FolderPath = new DataStorePath(result.FolderPath).RelativePath.TrimEnd('/'), FileName = file.Path, FullName = result.FolderPath + file.Path
		})).ToList();
	});

	public List<GuestOperatingSystem> GetGuestOperatingSystems() =>
		Enum.GetNames<VirtualMachineGuestOsIdentifier>().Select(name => new GuestOperatingSystem { Name = name }).ToList();

	public Task<List<VirtualMachineTemplate>> GetTemplates() => Task.Run(() =>
		Find<VimVirtualMachine>().Where(machine => machine.Config.Template).Select(machine => new VirtualMachineTemplate { Name = machine.Name }).ToList());

	public Task<List<DataCenter>> GetDataCenters() => Task.Run(() =>
		Find<Datacenter>().Select(datacenter => new DataCenter { Id = datacenter.MoRef.Value, Name = datacenter.Name, Clusters = Clusters(datacenter.MoRef) }).ToList());

	public Task<List<Cluster>> GetClusters() => Task.Run(() => Clusters(null));

	/// <summary>
	/// The machine goes into the root resource pool of the named host's cluster, with one disk
	/// backed by imageLocation and one VMXNET3 card on the named network. The negative keys are
	/// temporary device keys that only need to differ within the spec. Firmware is the lowercased
	/// enum name, so Efi gives "efi".
	/// </summary>
	public Task CreateVirtualMachine(VirtualMachineInfo virtualMachineInfo, string imageLocation, IProgress<IProgressInfo> progress) =>
		Run(progress, $"Creating {virtualMachineInfo.Name}", () =>
		{
			var (host, pool) = Placement(virtualMachineInfo.Host);
			((global::VMware.Vim.ResourcePool)client.GetView(pool, null)).CreateChildVM(new()
			{
				Name = virtualMachineInfo.Name, GuestId = virtualMachineInfo.GuestOperatingSystemName, NumCPUs = virtualMachineInfo.CpuNum, MemoryMB = virtualMachineInfo.MemoryMb,
				Files = new() { VmPathName = $"[{virtualMachineInfo.DataStoreName}]" },
				Firmware = virtualMachineInfo.GuestOperatingSystemFirmware.ToString().ToLowerInvariant(),
				BootOptions = new() { EfiSecureBootEnabled = virtualMachineInfo.IsEfiBootEnabled },
				DeviceChange =
				[
					new() { Operation = VirtualDeviceConfigSpecOperation.add, Device = new VirtualDisk { Key = -1, Backing = new VirtualDiskFlatVer2BackingInfo { FileName = imageLocation } } },
					new() { Operation = VirtualDeviceConfigSpecOperation.add, Device = new VirtualVmxnet3 { Key = -2, Backing = new VirtualEthernetCardNetworkBackingInfo { DeviceName = virtualMachineInfo.NetworkName } } }
				]
			}, host.MoRef);
		});

	/// <summary>
	/// The clone goes into the template's parent folder, on the named host, that host's cluster
	/// pool and the named datastore. Only CPU count and memory override the template's
	/// configuration.
	/// </summary>
	public Task CreateVirtualMachineFromTemplate(VirtualMachineInfo virtualMachineInfo, IProgress<IProgressInfo> progress) =>
		OnVirtualMachine(virtualMachineInfo.Template.Name, $"Creating {virtualMachineInfo.Name} from", progress, template =>
		{
			var (host, pool) = Placement(virtualMachineInfo.Host);
			template.CloneVM(template.Parent, virtualMachineInfo.Name, new()
			{
				Location = new() { Host = host.MoRef, Pool = pool, Datastore = FindByName<Datastore>(virtualMachineInfo.DataStoreName).MoRef },
				Config = new() { NumCPUs = virtualMachineInfo.CpuNum, MemoryMB = virtualMachineInfo.MemoryMb }
			});
		});

	public Task CreateVirtualMachineSnapshot(string vmName, string snapshotName, IProgress<IProgressInfo> progress) =>
		OnVirtualMachine(vmName, $"Creating snapshot {snapshotName} of", progress, machine => machine.CreateSnapshot(snapshotName, null, false, false));

	/// <summary>
	/// Returns once the guest's tools run; timeout is in seconds, past which a TimeoutException is thrown.
	/// </summary>
	public Task WaitForVirtualMachineToBoot(string name, int timeout, IProgress<IProgressInfo> progress) =>
		OnVirtualMachine(name, "Waiting for", progress, machine =>
		{
			// The deadline is fixed once. Each pass that finds the tools not running checks the
			// deadline, sleeps 500 ms and looks the machine up again, because a fetched view keeps
			// the values it was read with. Tools that already run return at once, even with
			// timeout 0. With timeout 1 it throws on the first pass after one second, about 1 to
			// 1.5 seconds in.
			for (var deadline = DateTime.UtcNow.AddSeconds(timeout); machine.Guest.ToolsRunningStatus != "guestToolsRunning"; machine = FindVirtualMachine(name, true))
			{
				if (DateTime.UtcNow > deadline) throw new TimeoutException($"{name} did not boot within {timeout} seconds");
				Thread.Sleep(500);
			}
		});

	public Task ResetVirtualMachine(string name, IProgress<IProgressInfo> progress) => OnVirtualMachine(name, "Resetting", progress, machine => machine.ResetVM());

	public Task StartVirtualMachine(string name, IProgress<IProgressInfo> progress) => OnVirtualMachine(name, "Starting", progress, machine => machine.PowerOnVM(null));

	/// <summary>
	/// With force the machine is powered off at once. Otherwise ShutdownGuest asks the guest
	/// operating system to shut down, which needs its tools running.
	/// </summary>
	public Task StopVirtualMachine(string name, bool force, IProgress<IProgressInfo> progress) =>
		OnVirtualMachine(name, "Stopping", progress, machine => (force ? (Action)machine.PowerOffVM : machine.ShutdownGuest)());

	public Task RestartVirtualMachine(string name, IProgress<IProgressInfo> progress) => OnVirtualMachine(name, "Restarting", progress, machine => machine.RebootGuest());

	/// <summary>
	/// Destroy removes the machine and deletes its files. UnregisterVM only removes it from the
	/// inventory and leaves its files on the datastore.
	/// </summary>
	public Task DeleteVirtualMachine(string name, bool deletePermanently, IProgress<IProgressInfo> progress) =>
		OnVirtualMachine(name, "Deleting", progress, machine => (deletePermanently ? (Action)machine.Destroy : machine.UnregisterVM)());

	/// <summary>
	/// Each VirtualDisk gets a remove change with no file operation, so its file stays on the
	/// datastore.
	/// </summary>
	public Task DetachVirtualDisks(string virtualMachineName, IProgress<IProgressInfo> progress) =>
		OnVirtualMachine(virtualMachineName, "Detaching the disks of", progress, machine => machine.ReconfigVM(new()
		{
			DeviceChange = machine.Config.Hardware.Device.OfType<VirtualDisk>().Select(disk => new VirtualDeviceConfigSpec { Operation = VirtualDeviceConfigSpecOperation.remove, Device = disk }).ToArray()
		}));

	/// <summary>
	/// Only the first disk moves, and its backing must be a flat version 2 file; with no disk,
	/// First throws. The task's result is the new path.
	/// </summary>
	public Task<string> MoveVirtualDisk(string vmName, string dataStoreName, string destinationPath, IProgress<IProgressInfo> progress) => Task.Run(() =>
	{
		var disk = FindVirtualMachine(vmName, true).Config.Hardware.Device.OfType<VirtualDisk>().First();
		return TransferVirtualDisk(((VirtualDiskFlatVer2BackingInfo)disk.Backing).FileName, dataStoreName, destinationPath, progress, true);
	});

	public Task CopyVirtualDisk(VirtualMachineInfo virtualMachineInfo, string destinationPath, IProgress<IProgressInfo> progress) =>
		Task.Run(() => TransferVirtualDisk(virtualMachineInfo.VirtualDiskName, virtualMachineInfo.DataStoreName, destinationPath, progress, false));

	public Task<VirtualMachine> GetVirtualMachine(string name) => GetVirtualMachine(name, false);

	/// <summary>
	/// Gives null for a missing machine unless throwIfVmDoesNotExist is set. Templates are found
	/// too.
	/// </summary>
	public Task<VirtualMachine> GetVirtualMachine(string name, bool throwIfVmDoesNotExist) =>
		Task.Run(() => FindVirtualMachine(name, throwIfVmDoesNotExist) is { } machine ? ToVirtualMachine(machine) : null);

	public Task ConvertVirtualMachineToTemplate(string vmName) => OnVirtualMachine(vmName, "Converting to template", null, machine => machine.MarkAsTemplate());

	/// <summary>
	/// The message is reported on the pool thread before the action runs, and is skipped when
	/// progress is null. An exception from the action faults the returned task.
	/// </summary>
	private static Task Run(IProgress<IProgressInfo> progress, string message, Action action) => Task.Run(() =>
	{
		progress?.Report(new ProgressInfo { Message = message });
		action();
	});

	/// <summary>
	/// Reports, for example, "Starting db". Because the lookup runs inside the task, a missing
	/// machine faults the task with VirtualMachineNotFoundException.
	/// </summary>
	private Task OnVirtualMachine(string name, string action, IProgress<IProgressInfo> progress, Action<VimVirtualMachine> call) =>
		Run(progress, $"{action} {name}", () => call(FindVirtualMachine(name, true)));

	/// <summary>
	/// Templates match too, and when names repeat the first view found wins.
	/// </summary>
	private VimVirtualMachine FindVirtualMachine(string name, bool throwIfMissing) => FindByName<VimVirtualMachine>(name)
		?? (throwIfMissing ? throw new VirtualMachineNotFoundException(name, $"Virtual machine {name} was not found") : null);

	private IEnumerable<T> Find<T>(ManagedObjectReference beginEntity = null) => client.FindEntityViews(typeof(T), beginEntity, null, null).Cast<T>();

	private T FindByName<T>(string name) where T : EntityViewBase => Find<T>().FirstOrDefault(view => view.Name == name);

	private IEnumerable<VimVirtualMachine> Machines() => Find<VimVirtualMachine>().Where(machine => !machine.Config.Template);

	/// <summary>
	/// A cluster's machines are the non-template ones whose current host is among the cluster's
	/// hosts, matched by id. Every cluster fetches all machines again.
	/// </summary>
	private List<Cluster> Clusters(ManagedObjectReference datacenter) => Find<ClusterComputeResource>(datacenter).Select(cluster => new Cluster
	{
		Id = cluster.MoRef.Value, Name = cluster.Name,
		Hosts = cluster.Host.Select(host => ToHost((HostSystem)client.GetView(host, null))).ToList(),
		VirtualMachines = Machines().Where(machine => cluster.Host.Any(host => host.Value == machine.Runtime.Host.Value)).Select(ToVirtualMachine).ToList()
	}).ToList();

	/// <summary>
	/// The host's parent must be a cluster, whose root pool is returned with the host. An unknown
	/// host name leaves host null, and reading its Parent then throws.
	/// </summary>
	private (HostSystem, ManagedObjectReference) Placement(string hostName)
	{
		var host = FindByName<HostSystem>(hostName);
		return (host, ((ClusterComputeResource)client.GetView(host.Parent, null)).ResourcePool);
	}

	private string TransferVirtualDisk(string source, string dataStoreName, string destinationPath, IProgress<IProgressInfo> progress, bool move)
	{
		// The destination keeps the source's file name in the new datastore and folder, so "[ds1]
		// web/web.vmdk" with ds2 and old gives "[ds2] old/web.vmdk".
		var destination = DataStorePath.Combine(dataStoreName, destinationPath, Path.GetFileName(new DataStorePath(source).RelativePath));
		progress?.Report(new ProgressInfo { Message = $"{(move ? "Moving" : "Copying")} {source} to {destination}" });
		var manager = (VirtualDiskManager)client.GetView(client.ServiceContent.VirtualDiskManager, null);
		// The first datacenter found serves as both source and destination datacenter, and both
		// calls pass force false.
		var datacenter = Find<Datacenter>().First().MoRef;
		if (move) manager.MoveVirtualDisk(source, datacenter, destination, datacenter, false, null);
		else manager.CopyVirtualDisk(source, datacenter, destination, datacenter, null, false);
		return destination;
	}

	private static Host ToHost(HostSystem host) => new() { Id = host.MoRef.Value, Name = host.Name };

	/// <summary>
	/// The power state is cast by numeric value, so both enums must list the states in the same
	/// order. A guest that reports no IP address gives an empty string.
	/// </summary>
	private static VirtualMachine ToVirtualMachine(VimVirtualMachine machine) => new()
	{
		Id = machine.MoRef.Value, Name = machine.Name, PowerState = (VirtualMachinePowerState)machine.Runtime.PowerState,
		Memory = machine.Config.Hardware.MemoryMB, CpuCount = machine.Config.Hardware.NumCPU, IpAddress = machine.Guest.IpAddress ?? string.Empty
	};
}
