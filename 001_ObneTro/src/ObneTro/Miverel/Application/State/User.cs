/*
 * Plain user record with a full constructor and FromJson, which hands the string to Json.FromJson.
 * Because valid is nullable, a user can have no validity value.
 */
using System.Collections.Generic;
using ObneTro.Lib.Unity.Json;

namespace ObneTro.Miverel.Application.State
{
    public class User
    {
        public long created;
        public int id;
        public List<int> tags;
        public long? valid;
        public string name;

        /// <summary>
        /// The empty constructor leaves tags null.
        /// </summary>
        public User()
        {
        }

        public User(long created, int id, List<int> tags, long? valid, string name)
        {
            this.created = created;
            this.id = id;
            this.tags = tags;
            this.valid = valid;
            this.name = name;
        }
        public static User FromJson(string data)
        {
            return Json.FromJson<User>(data);
        }
    }
}
