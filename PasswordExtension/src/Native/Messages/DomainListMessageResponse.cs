/*
 * Response listing entries matched to a domain, tagged with the DomainList message ID through the
 * base constructor.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using PasswordExtension.Model;
using PasswordExtension.Native.Messages;

namespace PasswordExtension.Native.Messages
{
  public class DomainListMessageResponse : BaseMessageResponse
  {
    [JsonProperty(PropertyName = "matches")]
    public List<DomainListItem> Matches { get; set; }

    public DomainListMessageResponse() : base(MessageIDs.DomainList)
    {

    }
  }
}
