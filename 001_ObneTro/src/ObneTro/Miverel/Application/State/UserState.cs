/*
 * Serializable user state mirroring User, with a full constructor, an in-place Update and a
 * conversion to User.
 */
using System;
using System.Collections.Generic;
using ObneTro.Lib.Unity.Pattern;

namespace ObneTro.Miverel.Application.State
{
    [Serializable]
    public class UserState
    {
        public int id;
        public long created;
        public long? valid;
        public string name;
        public List<int> tags = new List<int>();

        public UserState()
        {

        }
        public UserState(int id, long created, long? valid, string name, List<int> tags)
        {
            this.id = id;
            this.created = created;
            this.valid = valid;
            this.name = name;
            this.tags = tags;
        }
        /// <summary>
        /// Overwrites every field in place rather than replacing the object, so holders of this
        /// reference see the new values. The tags list is shared with newUser, not copied.
        /// </summary>
        public void Update(UserState newUser)
        {
            this.id = newUser.id;
            this.created = newUser.created;
            this.valid = newUser.valid;
            this.name = newUser.name;
            this.tags = newUser.tags;
        }

        /// <summary>
        /// Passes the same tags list to User, so changes made through either object affect both.
        /// </summary>
        public User ToUser()
        {
            return new User(created, id, tags, valid, name);
        }
    }
}
