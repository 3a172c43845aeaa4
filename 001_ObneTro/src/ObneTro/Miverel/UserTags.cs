/*
 * Serializable user tag data: a UserTags list of UserTag entries, each pointing to a
 * UserTagCollection that carries a name, collection, min, max and its own UserTag list.
 */
using System;
using System.Collections.Generic;

namespace ObneTro.Miverel
{
    [System.Serializable]
    public class UserTags
    {
        public List<UserTag> userTags = new List<UserTag>();
    }

    [System.Serializable]
    public class UserTag
    {
        public int id;
        public string name;
        public string attributes;
        public UserTagCollection userTagCollection;
    }


    public class UserTagCollection
    {
        public string name;
        public int collection;
        public int max;
        public int min;

        public List<UserTag> userTags = new List<UserTag>();
    }
}
