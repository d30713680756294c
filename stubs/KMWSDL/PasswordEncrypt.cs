// Stand-in for the outside library KMWSDL.PasswordEncrypt, which no package registry serves.
// Its encoding is plain: Base64 of the UTF-8 text "user:password".
using System;
using System.Text;

namespace KMWSDL.PasswordEncrypt
{
    public class PasswordEncrypt
    {
        /// <summary>The password as login_system sends it.</summary>
        public string getPasswordString(string user, string password)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
        }
    }
}
