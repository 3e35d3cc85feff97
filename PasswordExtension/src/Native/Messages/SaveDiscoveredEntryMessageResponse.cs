/*
 * Reply to a save request, tagged SaveDiscoveredEntry, reporting whether the new entry was stored.
 */
using Newtonsoft.Json;
using PasswordExtension.Native.Messages;

namespace PasswordExtension.Native.Messages
{
  public class SaveDiscoveredEntryMessageResponse : BaseMessageResponse
  {
    [JsonProperty(PropertyName = "wasSuccessful")]
    public bool AddedSuccessfully { get; set; }

    public SaveDiscoveredEntryMessageResponse() : base(MessageIDs.SaveDiscoveredEntry) { }
  }
}
