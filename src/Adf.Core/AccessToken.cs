/*
 * The maker's framework: a WeChat access token as the token API returns it, with the time it
 * expires.
 */
using System;

namespace Adf.Core.WebChat.Entity
{
    public class AccessToken
    {
        public string access_token { get; set; }

        public int expires_in { get; set; }

        public DateTime ExipreDateTime { get; set; }
    }
}
