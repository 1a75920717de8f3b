/*
 * Splits and builds data store paths of the form "[store] relative/path"; strings built by Combine
 * parse back into the same store and path.
 */
using System.Text.RegularExpressions;

namespace BraviDor.Hypervisor.Entities;

public class DataStorePath
{
    /// <summary>
    /// For "[ds1] vm/a.vmx" this yields "ds1" and "vm/a.vmx"; "[ds1]" alone yields an empty path.
    /// </summary>
    private const string DataStorePathRegex = @"^\[(?<datastore>[^\]]+)\]( (?<path>.*))?$";
    public string DataStore { get; set; }
    public string RelativePath { get; set; }

    public DataStorePath(string path)
    {
        ParseDataStorePath(path);
    }

    public void ParseDataStorePath(string path)
    {
        // Text without the bracket prefix does not match, so both properties keep their earlier
        // values, which are null right after construction.
        var dataStorePathMatch = new Regex(DataStorePathRegex).Match(path);

        if (dataStorePathMatch.Success)
        {
            DataStore = dataStorePathMatch.Groups["datastore"].Value;
            RelativePath = dataStorePathMatch.Groups["path"].Value;
        }
    }

    public static string Combine(string dataStore, params string[] parts)
    {
        // Combine("ds1", "vm", "a.vmdk") gives "[ds1] vm/a.vmdk".
        var path = string.Join("/", parts);

        return $"[{dataStore}] {path}";
    }
}
