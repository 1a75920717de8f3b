/*
 * Tests VimHypervisor against the in-memory server of VimClientImpl. Each test connects to its own
 * host name, and because servers are shared by URL, each test gets a fresh inventory loaded from
 * the same file; the expected names, paths and values reflect that file. The class is its own
 * progress sink and keeps reported messages in order. A second client on the same URL lets View
 * and Describe read the server's objects directly.
 */
using System.Security.Authentication;
using AM.Hypervisor.VMware.Vim;
using BraviDor.Data.Threading;
using BraviDor.Hypervisor.Entities;
using VMware.Vim;
using Xunit;
using VimVirtualMachine = VMware.Vim.VirtualMachine;

namespace BraviDor.Hypervisor.Tests;

public class HypervisorTests : IProgress<IProgressInfo>
{
	/// <summary>
	/// xUnit makes a new instance per test, so this holds one test's messages.
	/// </summary>
	private readonly List<string> messages = new();
	private VimClientImpl server;

	[Fact]
	public void ParsesPathsAndWhatCombineWritesAndKeepsItsValuesOnAMalformedOne()
	{
		// Literal paths and what Combine writes must both parse to datastore ds1 with the expected
		// relative path; a bare datastore gives an empty relative path.
		foreach (var (path, relativePath) in new[] { ("[ds1] vm/disk.vmdk", "vm/disk.vmdk"), ("[ds1]", ""), (DataStorePath.Combine("ds1"), ""), (DataStorePath.Combine("ds1", "vm", "disk.vmdk"), "vm/disk.vmdk") })
		{
			var parsed = new DataStorePath(path);
			Assert.Equal(("ds1", relativePath), (parsed.DataStore, parsed.RelativePath));
		}

		var malformed = new DataStorePath("[ds1] vm");
		// This string lacks the bracketed datastore, and the values parsed from "[ds1] vm" must
		// remain.
		malformed.ParseDataStorePath("ds1/vm");
		Assert.Equal(("ds1", "vm"), (malformed.DataStore, malformed.RelativePath));
	}

	[Fact]
	public async Task ConnectReadsTheServerOrThrowsWithItsUrlAndCause()
	{
		var hypervisor = Connect("connect");
		// The helper's URL ends in /sdk, which ServerRootUrl drops.
		Assert.Equal(("7c2f4a90-3d1e-4b8a-9f61-5e0a2c8d4b17", "https://connect.test"), (hypervisor.ServerId, hypervisor.ServerRootUrl));
		var uri = new Uri("https://failures.test/sdk");
		// Certificate errors are ignored here, so it is the login that fails.
		var wrongPassword = Assert.Throws<HypervisorConnectionException>(() => hypervisor.Connect(uri, "admin", "wrong", true));
		// The progress overload does not ignore certificate errors, so this passes only with an
		// inventory whose certificate is not trusted. Both calls reuse the one failures.test
		// server.
		var untrusted = await Assert.ThrowsAsync<HypervisorConnectionException>(() => hypervisor.Connect(uri, "admin", "Vmware1!", this));
		Assert.Equal((uri.ToString(), true, uri.ToString(), true), (wrongPassword.ServerUrl, wrongPassword.InnerException is UnauthorizedAccessException, untrusted.ServerUrl, untrusted.InnerException is AuthenticationException));
	}

	[Fact]
	public async Task GetVirtualMachinesListsEveryMachineButTemplatesAndFindsOneByName()
	{
		var hypervisor = Connect("machines");
		var machines = await hypervisor.GetVirtualMachines();
		// Machines come in inventory order with the template left out. db reports no IP address,
		// so its entry ends in a slash.
		Assert.Equal("web/PoweredOn/4096/2/192.0.2.11 db/PoweredOff/8192/4/ app/PoweredOn/2048/1/192.0.2.21", Join(machines.Select(machine => $"{machine.Name}/{machine.PowerState}/{machine.Memory}/{machine.CpuCount}/{machine.IpAddress}")));
		Assert.Equal(View("web").MoRef.Value, machines[0].Id);
		Assert.Equal(8192, (await hypervisor.GetVirtualMachine("db")).Memory);
		// A missing name gives null by default, throws with the flag, and makes an operation on it
		// throw.
		Assert.Null(await hypervisor.GetVirtualMachine("missing"));
		await Assert.ThrowsAsync<VirtualMachineNotFoundException>(() => hypervisor.GetVirtualMachine("missing", true));
		await Assert.ThrowsAsync<VirtualMachineNotFoundException>(() => hypervisor.StartVirtualMachine("missing", this));
	}

	[Fact]
	public async Task InventoryListsShowWhatTheServerHolds()
	{
		var hypervisor = Connect("inventory");
		var details = await hypervisor.GetVirtualMachineDetails(null);
		Assert.Equal("esx1 esx2 esx3 ds1 ds2 linux", Join(details.Hosts.Select(host => host.Name).Concat(details.DataStores.Select(store => store.Name)).Concat(details.Templates.Select(template => template.Name))));
		Assert.Equal("VM Network/0 Prod/100 Template Virtual disk", Join(details.Networks.Select(network => $"{network.Name}/{network.VLanId}").Concat(details.CreateFromOptions.Select(option => option.Name))));
		Assert.Contains(details.GuestOperatingSystems, system => system.Name == "ubuntu64Guest");
		Assert.Equal("DC1/Prod DC2/Test", Join((await hypervisor.GetDataCenters()).SelectMany(center => center.Clusters.Select(cluster => $"{center.Name}/{cluster.Name}"))));
		// The first cluster holds esx1 and esx2, so only the machines on them, web and db, are
		// listed.
		var cluster = (await hypervisor.GetClusters())[0];
		Assert.Equal("esx1 esx2 web db", Join(cluster.Hosts.Select(host => host.Name).Concat(cluster.VirtualMachines.Select(machine => machine.Name))));
	}

	[Fact]
	public async Task GetVirtualDisksListsTheVmdkFilesOfAFolderOrAWholeDataStore()
	{
		var hypervisor = Connect("disks");
		var image = Assert.Single(await hypervisor.GetVirtualDisks("[ds1] iso"));
		Assert.Equal(("ds1", "iso", "ubuntu.vmdk", "[ds1] iso/ubuntu.vmdk"), (image.DataStore, image.FolderPath, image.FileName, image.FullName));
		// A bare datastore lists the vmdk files of every folder, its root included.
		Assert.Equal("[ds1] web/web.vmdk [ds1] db/db.vmdk [ds1] iso/ubuntu.vmdk [ds1] base.vmdk", await Disks(hypervisor, DataStorePath.Combine("ds1")));
	}

	[Fact]
	public async Task CreateVirtualMachineAttachesTheImageAndATemplateCloneGetsADiskOfItsOwn()
	{
		var hypervisor = Connect("create");
		await hypervisor.CreateVirtualMachine(new()
		{
			Name = "new", Host = "esx3", DataStoreName = "ds2", CpuNum = 2, MemoryMb = 1024, NetworkName = "Prod",
			GuestOperatingSystemName = "ubuntu64Guest", GuestOperatingSystemFirmware = GuestOsFirmwareType.Efi, IsEfiBootEnabled = true
		}, "[ds1] iso/ubuntu.vmdk", this);
		var config = View("new").Config;
		Assert.Equal(("ubuntu64Guest", "efi", true, "[ds2]"), (config.GuestId, config.Firmware, config.BootOptions.EfiSecureBootEnabled, config.Files.VmPathName));
		// Describe gives the host and CPU/memory, then the device backings: the image file, then
		// the network name.
		Assert.Equal("esx3 2/1024 [ds1] iso/ubuntu.vmdk Prod", Describe("new"));
		await hypervisor.CreateVirtualMachineFromTemplate(new() { Name = "clone", Template = new() { Name = "linux" }, Host = "esx2", DataStoreName = "ds1", CpuNum = 4, MemoryMb = 1024 }, this);
		// The clone gets a new disk file in its own folder instead of the template's disk.
		Assert.Equal("esx2 4/1024 [ds1] clone/clone.vmdk", Describe("clone"));
		Assert.Equal("[ds1] clone/clone.vmdk", await Disks(hypervisor, "[ds1] clone"));
	}

	[Fact]
	public async Task PowerOperationsChangeTheMachinesStateAndTheBootWaitTimesOut()
	{
		var hypervisor = Connect("power");
		var started = DateTime.UtcNow;
		// db is off, so a one-second wait times out, and the elapsed time shows the deadline was
		// kept.
		await Assert.ThrowsAsync<TimeoutException>(() => hypervisor.WaitForVirtualMachineToBoot("db", 1, null));
		Assert.InRange(DateTime.UtcNow - started, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(5));
		await hypervisor.StartVirtualMachine("db", this);
		await hypervisor.WaitForVirtualMachineToBoot("db", 5, this);
		await hypervisor.RestartVirtualMachine("db", this);
		await hypervisor.ResetVirtualMachine("db", this);
		// Restart and reset leave the tools running.
		Assert.Equal("guestToolsRunning", View("db").Guest.ToolsRunningStatus);
		await hypervisor.StopVirtualMachine("db", false, this);
		await hypervisor.StopVirtualMachine("web", true, this);
		// web was forced off, db was shut down from the guest, and app was never touched.
		Assert.Equal("PoweredOff PoweredOff PoweredOn", Join((await hypervisor.GetVirtualMachines()).Select(machine => $"{machine.PowerState}")));
		// The first wait had no progress and reported nothing; every other call reported once, in
		// call order.
		Assert.Equal("Starting db|Waiting for db|Restarting db|Resetting db|Stopping db|Stopping web", string.Join("|", messages));
	}

	[Fact]
	public async Task SnapshotTemplateConversionAndDeleteChangeTheMachines()
	{
		var hypervisor = Connect("snapshot");
		await hypervisor.CreateVirtualMachineSnapshot("web", "before-update", this);
		Assert.Equal("before-update", Assert.Single(View("web").Snapshot.RootSnapshotList).Name);
		await hypervisor.ConvertVirtualMachineToTemplate("web");
		Assert.Equal("web linux", Join((await hypervisor.GetTemplates()).Select(template => template.Name)));
		// Destroy deletes web's disk file, while UnregisterVM leaves db's, as the listing below
		// shows.
		await hypervisor.DeleteVirtualMachine("web", true, this);
		await hypervisor.DeleteVirtualMachine("db", false, this);
		Assert.Equal("app", Assert.Single(await hypervisor.GetVirtualMachines()).Name);
		Assert.Equal("[ds1] db/db.vmdk [ds1] iso/ubuntu.vmdk [ds1] base.vmdk", await Disks(hypervisor, "[ds1]"));
	}

	[Fact]
	public async Task DiskOperationsLeaveTheFilesWhereTheyAreSent()
	{
		var hypervisor = Connect("move");
		await hypervisor.DetachVirtualDisks("db", this);
		// Only the host and size remain, since all of db's devices were disks.
		Assert.Equal("esx2 4/8192", Describe("db"));
		// The disk keeps its file name in the new folder and leaves ds1, while the copy below
		// leaves base.vmdk in place.
		Assert.Equal("[ds2] old/web.vmdk", await hypervisor.MoveVirtualDisk("web", "ds2", "old", this));
		await hypervisor.CopyVirtualDisk(new() { VirtualDiskName = "[ds1] base.vmdk", DataStoreName = "ds2" }, "old", this);
		Assert.Equal("[ds2] old/web.vmdk [ds2] old/base.vmdk", await Disks(hypervisor, "[ds2] old"));
		Assert.Equal("[ds1] db/db.vmdk [ds1] iso/ubuntu.vmdk [ds1] base.vmdk", await Disks(hypervisor, "[ds1]"));
	}

	/// <summary>
	/// Both the hypervisor and the second client ignore certificate errors, and the shared URL
	/// gives them the same inventory.
	/// </summary>
	private VimHypervisor Connect(string host)
	{
		var uri = new Uri($"https://{host}.test/sdk");
		var hypervisor = new VimHypervisor();
		hypervisor.Connect(uri, "admin", "Vmware1!", true);
		server = new VimClientImpl { IgnoreServerCertificateErrors = true };
		server.Connect(uri.ToString());
		return hypervisor;
	}

	private static string Join(IEnumerable<string> names) => string.Join(" ", names);

	private static async Task<string> Disks(VimHypervisor hypervisor, string path) => Join((await hypervisor.GetVirtualDisks(path)).Select(disk => disk.FullName));

	/// <summary>
	/// Single throws unless exactly one machine, template or not, has the name.
	/// </summary>
	private VimVirtualMachine View(string name) => (VimVirtualMachine)server.FindEntityViews(typeof(VimVirtualMachine), null, null, null).Single(view => view.Name == name);

	private string Describe(string name)
	{
		var machine = View(name);
		// Each backing must be a disk file or a network, or the cast throws.
		var devices = machine.Config.Hardware.Device.Select(device => device.Backing is VirtualDiskFlatVer2BackingInfo disk ? disk.FileName : ((VirtualEthernetCardNetworkBackingInfo)device.Backing).DeviceName);
		return Join(devices.Prepend($"{((HostSystem)server.GetView(machine.Runtime.Host, null)).Name} {machine.Config.Hardware.NumCPU}/{machine.Config.Hardware.MemoryMB}"));
	}

	/// <summary>
	/// This is an explicit implementation, so only the progress interface reaches it; the awaits in
	/// each test keep the messages in call order.
	/// </summary>
	void IProgress<IProgressInfo>.Report(IProgressInfo value) => messages.Add(value.Message);
}
