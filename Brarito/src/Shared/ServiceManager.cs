using Brarito.Pattern.Models;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace Brarito.Shared
{
    public static class ServiceManager
    {
        #region Fields

        private static readonly HttpClient client = new HttpClient();

        #endregion Fields

        #region Properties

        /// <summary>
        /// Kept in the "ServerAddress" preference, ending with a slash.
        /// </summary>
        private static string ServerAddress => PreferenceManager.GetPreference("ServerAddress") ?? "http://localhost:5080/";

        #endregion Properties

        #region Methods

        /// <summary>
        /// Posts {"Parameters":"a,b,c"} to {address}{name}; the answer text, or "" when the server
        /// cannot be reached or refuses the request.
        /// </summary>
        public static async Task<string> PostRequest(string name, Transfer transfer)
        {
            try
            {
                HttpResponseMessage response = await client.PostAsync(ServerAddress + name, new StringContent(transfer.SerializeWithJson(), Encoding.UTF8, "application/json"));
                return response.IsSuccessStatusCode ? await response.Content.ReadAsStringAsync() : string.Empty;
            }
            catch (Exception)
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// DateTime ticks of the server's clock as text.
        /// </summary>
        public static Task<string> GetServerTime() => PostRequest("ServerTime", string.Empty.ToTransfer());

        #endregion Methods
    }
}
