/*
 * Holds one region's identity plus its IKEv2 and OpenVPN endpoint details, and lets derived
 * classes raise change notifications.
 */
using System.ComponentModel;
using System.Diagnostics;
namespace CyleRia.Api.DalrotiaVpn
{
	[DebuggerDisplay("(Name={Name},Id={Id})")]
	public class MergedVpnRegion : INotifyPropertyChanged
	{
		public string Id { get; set; }

		public string Name { get; set; }

		public bool IsNearest { get; set; }

		public string Ikev2IpAddress { get; set; }

		public string Ikev2Hostname { get; set; }

		public string OpenVpnIpAddress { get; set; }

		public string OpenVpnHostname { get; set; }

		public int OpenVpnPort { get; set; }

		public string OpenVpnProtocol { get; set; }

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises PropertyChanged once per given name, in the order given; passing no names raises
		/// nothing, and nothing is raised when no handler is subscribed.
		/// </summary>
		protected virtual void OnPropertyChanged(params string[] propertyNames)
		{
			foreach (string name in propertyNames)
			{
				this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
			}
		}
	}
}
