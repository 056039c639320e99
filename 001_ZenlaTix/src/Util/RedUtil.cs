/*
 * Network checks. RedHabilitada asks the platform whether any interface is available;
 * CheckAccesoServicios returns true when the URL answers within 15 seconds, whatever its status,
 * and false on any exception.
 */
using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace ZenlaTix.Util
{
    public class RedUtil
    {
        public static bool RedHabilitada()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// True when the address answers an HTTP request, whatever its status code.
        /// </summary>
        public static async Task<bool> CheckAccesoServicios(string url)
        {
            try
            {
                // A new client per call, disposed together with the response.
                using (var client = new HttpClient { Timeout = TimeSpan.FromSeconds(15) })
                using (await client.GetAsync(url))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
