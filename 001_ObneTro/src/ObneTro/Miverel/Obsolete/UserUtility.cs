/*
 * Serializable user records: UserData holds separate release and development users. Each is a
 * UserJson with its tags and its last working tags.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ObneTro.Lib.Unity.Json;
using ObneTro.Lib.Unity.Log;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Miverel.Application.Utility;

namespace ObneTro.Miverel.Obsolete
{
    [Serializable]
    public class UserData : JsonObject
    {
        public UserJson ReleaseUser = new UserJson();
        public UserJson DevelopmentUser = new UserJson();
    }

    [Serializable]
    public class UserJson
    {
        public string name;
        public long valid;
        /// <summary>
        /// id and created start at -1 rather than zero.
        /// </summary>
        public int id = -1;
        public long created = -1;
        public List<int> tags = new List<int>();
        public List<int> lastWorkingTags = new List<int>();
    }


}
