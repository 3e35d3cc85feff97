using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security;
using System.Text;
using Utilizr;
using Utilizr.Info;
using Utilizr.Logging.Loggers;
using Utilizr.Rest;

namespace EvdeVik
{
	/// <summary>
	/// Sends a file body to the upload URL the service returned, as a multipart form with a JSON
	/// "params" part holding only the file name.
	/// </summary>
	public static class ApcUploader
	{
		private const string LOG_CAT = "EvdeVik";
		/// <summary>
		/// Must be set before Upload; it is read on every upload for the X-DALROTIA-APIKEY header.
		/// </summary>
		public static SecureString DalrotiaApiKey { private get; set; }
		
		public class ApcUploadParams
		{
			public ApcUploadGenData gen_data { get; set; }
		}

		public class ApcUploadGenData
		{
			public string file_name { get; set; }
		}

		public class ApcUploadMetadata
		{
			public string user_randid { get; set; }
			public int os_type { get; set; }
			public int os_vmajor { get; set; }
			public int os_vminor { get; set; }
			public int os_vbuild { get; set; }
		}

		public static void Upload(byte[] buf, string filePath, string uploadUrl, Logger logger = null)
		{
			var apcUploadParams = new ApcUploadParams()
			{
				gen_data = new ApcUploadGenData()
				{
					file_name = Path.GetFileName(filePath),
				}
			};

			var jsonParams = JsonConvert.SerializeObject(apcUploadParams);
			var paramsBytes = Encoding.UTF8.GetBytes(jsonParams);
			var fileParameters = new Dictionary<string, object>()
			{
				{"file", new FileUploadParam(buf, "file", "application/octet-stream") },
				{"params", new FileUploadParam(paramsBytes, "params", "application/json") }
			};

			var requestHeaders = new Dictionary<string, string>()
			{
				{ "X-DALROTIA-APIKEY", DalrotiaApiKey.ToUnsecureString() },
			};
			try
			{
				// The response body is not read; success means only that no exception was thrown.
				using (var response = MultipartFormPost.Post(uploadUrl, fileParameters, requestHeaders, 60000))
				{
				}
			}
			catch (WebException ex) when (ex.Response != null)
			{
				// The server's error body is logged, then the original exception is rethrown so
				// ScanFile fails. Failures with no HTTP reply, such as a timeout, pass on as they
				// are.
				using (var strm = ex.Response.GetResponseStream())
				{
					using (var sr = new StreamReader(strm, Encoding.UTF8))
					{
						var ret = sr.ReadToEnd();
						logger?.Info($"{LOG_CAT} [EvdeVik upload request error] [{filePath}] {ret}");
					}
				}

				throw;
			}
		}
	}
}
