/*
 * Persisted VPN configuration strings, plus one domain that is kept only as ciphertext in the
 * saved JSON. The constructor assembles a passphrase into a SecureString, and every encrypt or
 * decrypt call turns it back into a string. Reading the domain returns null or empty unchanged, or
 * "_INVALID_" if decryption fails. A failed write only logs the error and leaves the previous
 * ciphertext in place.
 */
using Newtonsoft.Json;
using CyleRia.Api.Requests;
using System;
using System.Security;
using System.Security.Cryptography;
using Utilizr;
using Utilizr.Crypto;
using Utilizr.Info;
using Utilizr.Logging;

namespace CyleRia
{
  public class VpnSecrets : Loadable<VpnSecrets>
  {
    private readonly SecureString _passPhrase = new System.Security.SecureString();

    /// <summary>
    /// A private field that is serialized through the attribute. It holds ciphertext only, so read
    /// and write it through the Get and Set methods.
    /// </summary>
    [JsonProperty(PropertyName = "VpnDomainA")]
    string _encryptedDalrotiaVpnDomain;

    public VpnSecrets()
    {
      var p1 = "yBFI";
      var p2 = "Ikdj";
      var p3 = "2Jdks";
      var p4 = "3IPBLjfI380FjFFk";
      var p5 = "JE9I3jkD";
      var p6 = "Ky83Bijfj9JK";

      // The fragments and their order fix the passphrase. Changing either one makes previously
      // saved domains fail to decrypt, and they then come back as "_INVALID_".
      foreach (char s in (p1 + "d" + p2 + "d" + p3 + "d" + p4 + p5 + p6).ToCharArray())
      {
        _passPhrase.AppendChar(s);
      }
    }

    [JsonProperty(PropertyName = "OpenVpnConfig")]
    public string OpenVpnConfigWindsribe { get; set; }

    [JsonProperty(PropertyName = "IPSecSharedSecret")]
    public string IPSecSharedSecretWindscribe { get; set; }

    [JsonProperty(PropertyName = "OpenVpnConfigA")]
    public string OpenVpnConfigDalrotia { get; set; }

    [JsonProperty(PropertyName = "UpdatedUtc")]
    public long SecretsUpdatedUtc { get; set; }

    public long HostUpdatedUtc { get; set; }

    public string GetDalrotiaVpnDomain() {
      // Null or empty is returned as it is, so callers must check for both of those as well as the
      // "_INVALID_" value.
      if (string.IsNullOrEmpty(_encryptedDalrotiaVpnDomain))
        return _encryptedDalrotiaVpnDomain;
      
      try {
        return StringEncrypter.DecryptString(_encryptedDalrotiaVpnDomain, _passPhrase.ToUnsecureString());
      }
      catch (Exception ex) {
        Log.Exception(ex, "Invalid ciphertext, decryption exception");
        return "_INVALID_";
      }
    }

    public void SetDalrotiaVpnDomain(string newDomain) {
      try {
        _encryptedDalrotiaVpnDomain = StringEncrypter.EncryptString(newDomain, _passPhrase.ToUnsecureString());
      }
      catch (Exception ex) {
        Log.Exception(ex, "Failed to encrypt Dalrotia domain");
      }
    }

    protected override string CustomDeserializeStep(string source)
    {
      return source;
    }

    protected override string CustomSerializeStep(string source)
    {
      return source;
    }

    protected override string getLoadPath()
    {
      return System.IO.Path.Combine(AppInfo.DataDirectory, "vpnSecrets.dat");
    }
  }
}
