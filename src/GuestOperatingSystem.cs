/*
 * Guest operating system choice by name, plus the firmware types a guest can boot with.
 */
namespace BraviDor.Hypervisor.Entities;

public class GuestOperatingSystem
{
    public string Name { get; set; }
}

public enum GuestOsFirmwareType
{
    Bios,
    Efi
}
