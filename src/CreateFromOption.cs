/*
 * Fixed set of creation choices; each static property returns a new instance, so compare by Name
 * rather than by reference.
 */
namespace BraviDor.Hypervisor.Entities;

public class CreateFromOption
{
    private CreateFromOption(string value)
    {
        Name = value;
    }

    public string Name { get; set; }

    public static CreateFromOption Template => new("Template");

    public static CreateFromOption VirtualDisk => new("Virtual disk");
}
