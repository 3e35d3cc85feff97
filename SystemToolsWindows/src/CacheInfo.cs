using System.Runtime.Serialization;
using SystemToolsWindows.WebData.Implementation;

/// <summary>
/// Records whether a named cache exists for the given browser.
/// </summary>
public class CacheInfo
{
    [DataMember]
    public bool Exists { get; set; }
    [DataMember]
    public string Name { get; set; }
    [DataMember]
    public Browser Browser { get; set; }
}
