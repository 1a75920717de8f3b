namespace BraviDor.Data.Threading;

/// <summary>
/// The progress that a long hypervisor operation reports.
/// </summary>
public interface IProgressInfo
{
	string Message { get; set; }
}

public class ProgressInfo : IProgressInfo
{
	public string Message { get; set; }
}
