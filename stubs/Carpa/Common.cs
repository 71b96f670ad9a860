// Stand-in for the Carpa framework's common utilities: string encryption and hashing, the
// application path, the session wrapper and the online user count.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Web.SessionState;

namespace Carpa.Common
{
    public static class StringUtils
    {
        static readonly byte[] key = new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes("MisaLio site string key"));

        static SymmetricAlgorithm CreateAes()
        {
            Aes aes = Aes.Create();
            aes.Key = key;
            aes.IV = new byte[16];
            Array.Copy(key, aes.IV, 16);
            return aes;
        }

        /// <summary>AES encryption of the UTF-8 text, as URL-safe base64.</summary>
        public static string Encrypt(string text)
        {
            using (SymmetricAlgorithm aes = CreateAes())
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(text ?? "");
                byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);
                return Convert.ToBase64String(cipher).TrimEnd('=').Replace('+', '-').Replace('/', '_');
            }
        }

        public static string Decrypt(string text)
        {
            string base64 = (text ?? "").Replace('-', '+').Replace('_', '/');
            base64 = base64.PadRight(base64.Length + (4 - base64.Length % 4) % 4, '=');
            using (SymmetricAlgorithm aes = CreateAes())
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] cipher = Convert.FromBase64String(base64);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        /// <summary>MD5 of the UTF-8 text as lower-case hex.</summary>
        public static string MD5(string text)
        {
            using (MD5 md5 = System.Security.Cryptography.MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(text)))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }

    public static class SystemInfo
    {
        /// <summary>The web root's folder, ending with a slash.</summary>
        public static string AppBasePath
        {
            get
            {
                string path = HttpRuntime.AppDomainAppPath;
                return path.EndsWith("/") || path.EndsWith("\\") ? path : path + Path.DirectorySeparatorChar;
            }
        }
    }
}

namespace Carpa.Web.Common
{
    public interface ISessionGateway
    {
        object this[string key] { get; set; }
    }

    public class SessionGateway : ISessionGateway
    {
        readonly HttpSessionState session;

        public SessionGateway(HttpSessionState session)
        {
            this.session = session;
        }

        public object this[string key]
        {
            get { return session[key]; }
            set { session[key] = value; }
        }
    }

    public static class WebUtils
    {
        /// <summary>Turns "~/path" into the path under the application's virtual root.</summary>
        public static string ConvertUrl(string url)
        {
            if (url == null || !url.StartsWith("~"))
                return url;
            string root = HttpRuntime.AppDomainAppVirtualPath ?? "/";
            return root.TrimEnd('/') + url.Substring(1);
        }
    }

    public static class SessionCacheManager
    {
        /// <summary>Drops what the session keeps for its pages.</summary>
        public static void Clear(HttpSessionState session)
        {
            session.Clear();
        }
    }

    /// <summary>Counts the signed-in sessions and keeps the highest count seen.</summary>
    public static class OnlineUserManager
    {
        static readonly Dictionary<string, ulong> users = new Dictionary<string, ulong>();
        static int maxOnlineUser;

        public static void Init()
        {
            lock (users)
            {
                users.Clear();
                maxOnlineUser = 0;
            }
        }

        public static void Login(HttpSessionState session, ulong userId, string ip)
        {
            lock (users)
            {
                users[session.SessionID] = userId;
                maxOnlineUser = Math.Max(maxOnlineUser, users.Count);
            }
        }

        public static void Logout(HttpSessionState session)
        {
            lock (users)
                users.Remove(session.SessionID);
        }

        public static int OnlineUser
        {
            get { lock (users) return users.Count; }
        }

        public static int MaxOnlineUser
        {
            get { lock (users) return maxOnlineUser; }
        }
    }
}
