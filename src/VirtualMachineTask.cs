/*
 * Base for virtual machine requests, carrying a task id and a main task id.
 */
using System;

namespace BraviDor.Hypervisor.Entities;

public class VirtualMachineTask
{
    public Guid TaskId { get; set; }
    public Guid MainTaskId { get; set; }
}
