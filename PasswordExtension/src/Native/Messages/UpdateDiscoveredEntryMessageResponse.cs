/*
 * Reply to an update request, tagged UpdateDiscoveredEntry, reporting whether the update
 * succeeded.
 */
using Newtonsoft.Json;
using PasswordExtension.Native.Messages;

namespace PasswordExtension.Native.Messages
{
  public class UpdateDiscoveredEntryMessageResponse : BaseMessageResponse
  {
    [JsonProperty(PropertyName = "wasSuccessful")]
    public bool UpdatedSuccessfully { get; set; }

    public UpdateDiscoveredEntryMessageResponse() : base(MessageIDs.UpdateDiscoveredEntry) { }
  }
}
