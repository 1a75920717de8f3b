// Stand-in for VMware's VimClientImpl and a vCenter: the first connection to a server URL loads inventory.json
// (or the file that VIM_INVENTORY names) into memory, and later connections to that URL share it.
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Security.Authentication;
using System.Text.Json;

namespace VMware.Vim;

public class VimClientImpl
{
	private static readonly ConcurrentDictionary<string, Inventory> Servers = new();
	private Inventory inventory;

	public bool IgnoreServerCertificateErrors { get; set; }
	public ServiceContent ServiceContent { get; set; }

	public void Connect(string serviceUrl)
	{
		inventory = Servers.GetOrAdd(serviceUrl, _ => Inventory.Load());
		if (!inventory.CertificateTrusted && !IgnoreServerCertificateErrors) throw new AuthenticationException($"The certificate of {serviceUrl} is not trusted.");
		ServiceContent = new() { About = new() { InstanceUuid = inventory.InstanceUuid }, VirtualDiskManager = inventory.Views.OfType<VirtualDiskManager>().First().MoRef };
	}

	public void Login(string userName, string password)
	{
		// A wrong login throws UnauthorizedAccessException here, where VMware's client raises its
		// own fault type.
		if (userName != inventory.User || password != inventory.Password) throw new UnauthorizedAccessException("Incorrect user name or password.");
	}

	/// <summary>
	/// The filter and properties are ignored here, a begin entity matches only its direct children,
	/// and the shared live objects are returned. VMware's client searches the whole subtree below
	/// the begin entity and returns views holding the values read at that moment.
	/// </summary>
	public List<EntityViewBase> FindEntityViews(Type viewType, ManagedObjectReference beginEntity, NameValueCollection filter, string[] properties) =>
		inventory.Views.OfType<EntityViewBase>().Where(view => viewType.IsInstanceOfType(view) && (beginEntity == null || view.Parent?.Value == beginEntity.Value)).ToList();

	public ViewBase GetView(ManagedObjectReference moRef, string[] properties) => inventory.View(moRef);
}

internal record MachineData(string Name, string Host, int Cpu, int MemoryMb, bool PoweredOn, string IpAddress, string Disk, bool Template);

internal record Inventory(string User, string Password, string InstanceUuid, bool CertificateTrusted, Dictionary<string, Dictionary<string, string[]>> Datacenters,
	List<string> Datastores, List<string> Files, Dictionary<string, int> Networks, List<MachineData> VirtualMachines)
{
	internal readonly List<ViewBase> Views = new();
	private int count;

	internal static Inventory Load()
	{
		var file = Environment.GetEnvironmentVariable("VIM_INVENTORY") ?? Path.Combine(AppContext.BaseDirectory, "inventory.json");
		var inventory = JsonSerializer.Deserialize<Inventory>(File.ReadAllText(file));
		var browser = inventory.Add(new HostDatastoreBrowser());
		inventory.Add(new VirtualDiskManager());
		var portgroups = inventory.Networks.Select(network => new HostPortGroup { Spec = new() { Name = network.Key, VlanId = network.Value } }).ToArray();
		foreach (var (datacenterName, clusters) in inventory.Datacenters)
		{
			var datacenter = inventory.Add(new Datacenter { Name = datacenterName });
			foreach (var (clusterName, hosts) in clusters)
			{
				var cluster = inventory.Add(new ClusterComputeResource { Name = clusterName, Parent = datacenter.MoRef, ResourcePool = inventory.Add(new ResourcePool()).MoRef });
				cluster.Host = hosts.Select(host => inventory.Add(new HostSystem { Name = host, Parent = cluster.MoRef, Config = new() { Network = new() { Portgroup = portgroups } } }).MoRef).ToArray();
			}
		}

		foreach (var name in inventory.Datastores) inventory.Add(new Datastore { Name = name, Browser = browser.MoRef });
		foreach (var name in inventory.Networks.Keys) inventory.Add(new Network { Name = name });

		foreach (var data in inventory.VirtualMachines)
		{
			var host = inventory.Views.OfType<HostSystem>().First(host => host.Name == data.Host).MoRef;
			var disk = new VirtualDisk { Backing = new VirtualDiskFlatVer2BackingInfo { FileName = data.Disk } };
			var machine = inventory.AddVirtualMachine(data.Name, host, new() { Template = data.Template, Hardware = new() { NumCPU = data.Cpu, MemoryMB = data.MemoryMb, Device = [disk] } });
			machine.Power(data.PoweredOn);
			machine.Guest.IpAddress = data.IpAddress;
		}

		return inventory;
	}

	internal T Add<T>(T view) where T : ViewBase
	{
		view.MoRef = new() { Value = $"{view.GetType().Name.ToLowerInvariant()}-{++count}" };
		view.Inventory = this;
		Views.Add(view);
		return view;
	}

	internal VirtualMachine AddVirtualMachine(string name, ManagedObjectReference host, VirtualMachineConfigInfo config)
	{
		var machine = Add(new VirtualMachine { Name = name, Config = config, Runtime = new() { Host = host }, Guest = new() });
		machine.Power(false);
		return machine;
	}

	internal ViewBase View(ManagedObjectReference reference) => Views.First(view => view.MoRef.Value == reference.Value);
}
