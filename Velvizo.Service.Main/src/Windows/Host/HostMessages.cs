using System.Runtime.Serialization;
using Velvizo.Standalone.Settings;

namespace Velvizo.Windows.Host
{
    /// <summary>
    /// One IHostProxy call as it travels to the host: the method's name and its arguments.
    /// </summary>
    [DataContract]
    public sealed class HostCall
    {
        [DataMember] public string Method { get; set; }
        [DataMember] public string Name { get; set; }
        [DataMember] public BaseBucket Bucket { get; set; }
    }

    /// <summary>
    /// The host's answer: the call's results, or the message of the error it raised.
    /// </summary>
    [DataContract]
    public sealed class HostReply
    {
        [DataMember] public string Error { get; set; }
        [DataMember] public VelvizoSettings Settings { get; set; }
        [DataMember] public bool Success { get; set; }
        [DataMember] public string Text { get; set; }
    }
}
