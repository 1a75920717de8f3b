// Stand-in for the managed and data objects of VMware's VMware.Vim library, with only what this project calls.
namespace VMware.Vim;

public class ViewBase { internal Inventory Inventory; public ManagedObjectReference MoRef; }
public class EntityViewBase : ViewBase { public string Name; public ManagedObjectReference Parent; }
public class HostSystem : EntityViewBase { public HostConfigInfo Config; }
public class Network : EntityViewBase { }
public class Datacenter : EntityViewBase { }
public class ClusterComputeResource : EntityViewBase { public ManagedObjectReference[] Host; public ManagedObjectReference ResourcePool; }
public class Datastore : EntityViewBase { public ManagedObjectReference Browser; }

public class ResourcePool : EntityViewBase
{
	public void CreateChildVM(VirtualMachineConfigSpec config, ManagedObjectReference host) => Inventory.AddVirtualMachine(config.Name, host, new()
	{
		GuestId = config.GuestId, Firmware = config.Firmware, BootOptions = config.BootOptions, Files = config.Files,
		Hardware = new() { NumCPU = config.NumCPUs ?? 1, MemoryMB = config.MemoryMB ?? 1024, Device = VirtualMachine.Apply([], config.DeviceChange) }
	});
}

public class VirtualMachine : EntityViewBase
{
	public VirtualMachineConfigInfo Config;
	public VirtualMachineRuntimeInfo Runtime;
	public GuestInfo Guest;
	public VirtualMachineSnapshotInfo Snapshot;

	/// <summary>
	/// Here every power call changes the power state at once and sets the tools status with it. On
	/// a vSphere server the tools start only some time after the guest boots, and a guest shutdown
	/// or reboot finishes after the call returns.
	/// </summary>
	public void PowerOnVM(ManagedObjectReference host) => Power(true);
	public void ResetVM() => Power(true);
	public void RebootGuest() => Power(true);
	public void PowerOffVM() => Power(false);
	public void ShutdownGuest() => Power(false);
	public void MarkAsTemplate() => Config.Template = true;
	public void UnregisterVM() => Inventory.Views.Remove(this);
	public void ReconfigVM(VirtualMachineConfigSpec spec) => Config.Hardware.Device = Apply(Config.Hardware.Device, spec.DeviceChange);

	/// <summary>
	/// Here each snapshot becomes another root, while vSphere makes a new snapshot a child of the
	/// current one.
	/// </summary>
	public void CreateSnapshot(string name, string description, bool memory, bool quiesce) =>
		Snapshot = new() { RootSnapshotList = [.. Snapshot?.RootSnapshotList ?? [], new() { Name = name }] };

	public void Destroy()
	{
		UnregisterVM();
		foreach (var disk in Config.Hardware.Device.OfType<VirtualDisk>()) Inventory.Files.Remove(((VirtualDiskFlatVer2BackingInfo)disk.Backing).FileName);
	}

	public void CloneVM(ManagedObjectReference folder, string name, VirtualMachineCloneSpec spec)
	{
		var path = $"[{((Datastore)Inventory.View(spec.Location.Datastore)).Name}] {name}/{name}.vmdk";
		Inventory.Files.Add(path);
		var disk = new VirtualDisk { Backing = new VirtualDiskFlatVer2BackingInfo { FileName = path } };
		Inventory.AddVirtualMachine(name, spec.Location.Host, new()
		{
			GuestId = Config.GuestId, Firmware = Config.Firmware,
			Hardware = new() { NumCPU = spec.Config.NumCPUs ?? Config.Hardware.NumCPU, MemoryMB = spec.Config.MemoryMB ?? Config.Hardware.MemoryMB, Device = [.. Config.Hardware.Device.Where(device => device is not VirtualDisk), disk] }
		});
	}

	internal static VirtualDevice[] Apply(VirtualDevice[] devices, VirtualDeviceConfigSpec[] changes) => changes.Aggregate(devices, (list, change) =>
		change.Operation == VirtualDeviceConfigSpecOperation.add ? [.. list, change.Device] : list.Where(device => device.Key != change.Device.Key).ToArray());

	internal void Power(bool on)
	{
		Runtime.PowerState = on ? VirtualMachinePowerState.poweredOn : VirtualMachinePowerState.poweredOff;
		Guest.ToolsRunningStatus = on ? "guestToolsRunning" : "guestToolsNotRunning";
	}
}

public class HostDatastoreBrowser : ViewBase
{
	/// <summary>
	/// The search spec is ignored here; the vSphere browser applies its patterns.
	/// </summary>
	public HostDatastoreBrowserSearchResults[] SearchDatastoreSubFolders(string datastorePath, HostDatastoreBrowserSearchSpec searchSpec)
	{
		var folder = datastorePath.TrimEnd('/', ' ') + (datastorePath.TrimEnd().EndsWith(']') ? " " : "/");
		return Inventory.Files.Where(file => file.StartsWith(folder)).GroupBy(file => file[..(Math.Max(file.LastIndexOf('/'), file.IndexOf(' ')) + 1)])
			.Select(group => new HostDatastoreBrowserSearchResults { FolderPath = group.Key, File = group.Select(file => new FileInfo { Path = file[group.Key.Length..] }).ToArray() }).ToArray();
	}
}

public class VirtualDiskManager : ViewBase
{
	/// <summary>
	/// Both disk calls here ignore the datacenters and force and never check whether the
	/// destination exists. A vSphere server raises a fault for an existing destination when force
	/// is false.
	/// </summary>
	public void MoveVirtualDisk(string sourceName, ManagedObjectReference sourceDatacenter, string destName, ManagedObjectReference destDatacenter, bool? force, object[] profile)
	{
		CopyVirtualDisk(sourceName, sourceDatacenter, destName, destDatacenter, null, force);
		Inventory.Files.Remove(sourceName);
	}

	public void CopyVirtualDisk(string sourceName, ManagedObjectReference sourceDatacenter, string destName, ManagedObjectReference destDatacenter, object destSpec, bool? force)
	{
		if (!Inventory.Files.Contains(sourceName)) throw new FileNotFoundException(sourceName);
		Inventory.Files.Add(destName);
	}
}

public class ManagedObjectReference { public string Value; }
public class ServiceContent { public AboutInfo About; public ManagedObjectReference VirtualDiskManager; }
public class AboutInfo { public string InstanceUuid; }

public enum VirtualMachinePowerState { poweredOff, poweredOn }
public enum VirtualMachineGuestOsIdentifier { otherGuest64, ubuntu64Guest, windows2019srv_64Guest }
public class VirtualMachineConfigInfo { public bool Template; public string GuestId; public string Firmware; public VirtualMachineBootOptions BootOptions; public VirtualMachineFileInfo Files; public VirtualHardware Hardware; }
public class VirtualHardware { public int NumCPU; public int MemoryMB; public VirtualDevice[] Device; }
public class VirtualMachineRuntimeInfo { public VirtualMachinePowerState PowerState; public ManagedObjectReference Host; }
public class GuestInfo { public string IpAddress; public string ToolsRunningStatus; }
public class VirtualMachineSnapshotInfo { public VirtualMachineSnapshotTree[] RootSnapshotList; }
public class VirtualMachineSnapshotTree { public string Name; }
public class VirtualMachineFileInfo { public string VmPathName; }
public class VirtualMachineBootOptions { public bool? EfiSecureBootEnabled; }

public class VirtualMachineConfigSpec { public string Name; public string GuestId; public string Firmware; public int? NumCPUs; public int? MemoryMB; public VirtualMachineFileInfo Files; public VirtualMachineBootOptions BootOptions; public VirtualDeviceConfigSpec[] DeviceChange; }
public class VirtualMachineCloneSpec { public VirtualMachineRelocateSpec Location; public VirtualMachineConfigSpec Config; }
public class VirtualMachineRelocateSpec { public ManagedObjectReference Datastore; public ManagedObjectReference Host; public ManagedObjectReference Pool; }
public class VirtualDeviceConfigSpec { public VirtualDeviceConfigSpecOperation? Operation; public VirtualDevice Device; }
public enum VirtualDeviceConfigSpecOperation { add, remove }

public class VirtualDevice { public int Key; public VirtualDeviceBackingInfo Backing; }
public class VirtualDeviceBackingInfo { }
public class VirtualDisk : VirtualDevice { }
public class VirtualDiskFlatVer2BackingInfo : VirtualDeviceBackingInfo { public string FileName; }
public class VirtualVmxnet3 : VirtualDevice { }
public class VirtualEthernetCardNetworkBackingInfo : VirtualDeviceBackingInfo { public string DeviceName; }

public class HostConfigInfo { public HostNetworkInfo Network; }
public class HostNetworkInfo { public HostPortGroup[] Portgroup; }
public class HostPortGroup { public HostPortGroupSpec Spec; }
public class HostPortGroupSpec { public string Name; public int VlanId; }

public class HostDatastoreBrowserSearchSpec { }
public class HostDatastoreBrowserSearchResults { public string FolderPath; public FileInfo[] File; }
public class FileInfo { public string Path; }
