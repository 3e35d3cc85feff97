/*
 * Reply to a create-entry request, typed MessageIDs.CreateEntry, returning the password under pwd.
 */
using Newtonsoft.Json;

namespace PasswordExtension.Native.Messages
{
    public class CreateEntryMessageResponse : BaseMessageResponse
	{
        public CreateEntryMessageResponse():base(MessageIDs.CreateEntry) 
        { 
        }

        [JsonProperty(PropertyName = "pwd")]
        public string Password { get; set; }
    }
}
