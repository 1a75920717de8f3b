/*
 * Server address and credentials for opening a connection, with all four properties marked as
 * data-contract members.
 */
using System.Runtime.Serialization;

namespace BraviDor.Hypervisor.Entities;

[DataContract]
public class ConnectionInfo
{
    public ConnectionInfo()
    {
    }

    public ConnectionInfo(string server, string user, string password)
    {
        Server = server;
        User = user;
        Password = password;
    }

    [DataMember]
    public string Server { get; set; }
    [DataMember]
    public string User { get; set; }
    [DataMember]
    public string Password { get; set; }
    /// <summary>
    /// The three-argument constructor does not set this, so it stays false unless assigned.
    /// </summary>
    [DataMember]
    public bool IgnoreCertificateErrors { get; set; }
}
