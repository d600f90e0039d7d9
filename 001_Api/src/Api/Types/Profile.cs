/*
 * The signed-in user's profile, with a token inherited from TransactionKey. It can be built empty
 * or from an AuthUser.
 */
using System;

namespace Api.Types
{
    [Serializable]
    public class Profile : TransactionKey
    {
        public int id;
        public string last_name;
        public string first_name;
        /// <summary>
        /// If last_name is null, the result is first_name with a trailing space.
        /// </summary>
        public string name => first_name + " " + last_name;
        public string role;
        public int role_id;

        public string nameGuest;
        private AuthUser oldUser;

        public int status;
        public string hw_type;
        public int notification;

        public float balance;
        public string franch_email = string.Empty;
        
        public bool disabled;

        public Profile()
        {
        }

        public Profile(AuthUser user)
        {
            // Only these fields are copied. id, last_name, role_id, balance and disabled keep
            // their defaults.
            oldUser = user;
            first_name = user.name;
            token = user.token;
            role = user.role;
            status = user.status;
            hw_type = user.hw_type;
            notification = user.notification;
            franch_email = user.franch_email;
        }
    }
}
