using System;
using System.Collections.Generic;
using UnityEngine;

namespace ObneTro.Miverel
{

    /// <summary>
    /// Class offers interface to cluster item and cluster item containter
    /// </summary>
    [System.Serializable]
    public class Cluster
    {
        public string access;
        public string circleImage;
        public int circleImageId;
        public string code;
        public long created;
        public string description;
        public long end;
        public string image;
        public int imageId;
        public float latitude;
        public int linkImageId;
        public string linkImage;
        public string linkText;
        public string linkUrl;
        public float longitude;
        public string name;
        public long priority;
        public string qrCode;
        public long start;
        public string url;
        public long userId;
        public string twitterUrl;

        /// <summary>
        /// Takes json string and converts it to a Cluster object
        /// 
        /// @param json-string data string
        /// @return           return Cluster object
        /// </summary>
        public static Cluster FromJson(string data)
        {
            // JsonUtility needs a top-level object. Keys missing from data leave fields at 0 or
            // null.
            return JsonUtility.FromJson<Cluster>(data);
        }
    }

    /// <summary>
    /// ClusterList offers an interface for storing cluster elements
    /// </summary>
    [System.Serializable]
    public class ClusterList
    {
        public List<Cluster> cluster;
        public string eTag;

        /// <summary>
        /// Takes json string and converts it to a ClusterList object
        /// 
        /// @param json-string data string
        /// @return           return ClusterList object
        /// </summary>
        public static ClusterList FromJson(string data)
        {
            ClusterList list = new ClusterList();
            // data is a JSON array. eTag is not filled from it.
            list.cluster = new List<Cluster>(Lib.Utility.Util.GetJsonArray<Cluster>(data));
            return list;
        }

        /// <summary>
        /// Convert ClusterList object into json string
        /// 
        /// @return           return json string
        /// </summary>
        public string ToJson()
        {
            // Produces an object with "cluster" and "eTag", not the bare array that FromJson
            // reads, so output and input formats differ.
            return JsonUtility.ToJson(this);
        }
    }

    /// <summary>
    /// ClusterCodeList offers an interface for storing cluster codes
    /// </summary>
    [System.Serializable]
    public class ClusterCodeList
    {
        public List<string> clusterCodes;
        public string eTag;

        /// <summary>
        /// Takes json string and converts it to a ClusterCodeList object
        /// 
        /// @param json-string data string
        /// @return           return ClusterCodeList object
        /// </summary>
        public static ClusterCodeList FromJson(string data)
        {
            ClusterCodeList list = new ClusterCodeList();
            // data is a JSON array of strings. eTag stays unset.
            list.clusterCodes = new List<string>(Lib.Utility.Util.GetJsonArray<string>(data));
            return list;
        }

        /// <summary>
        /// Convert ClusterCodeList object into json string
        /// 
        /// @return           return json string
        /// </summary>
        public string ToJson()
        {
            // Output is an object with "clusterCodes" and "eTag", unlike the bare array FromJson
            // expects.
            return JsonUtility.ToJson(this);
        }
    }

    /// <summary>
    /// Result of a tag search: the matching cluster codes plus the most used tags with their
    /// counts.
    /// </summary>
    [System.Serializable]
    public class ClusterSearchTag
    {
        public string[] clusterCodes;
        public SimpleTag[] mostUsedTags;

        /// <summary>
        /// Takes json string and converts it to a ClusterSearchTag object
        /// 
        /// @param json-string data string
        /// @return           return ClusterSearchTag object
        /// </summary>
        public static ClusterSearchTag FromJson(string data)
        {
            return JsonUtility.FromJson<ClusterSearchTag>(data);
        }

    }

    [System.Serializable]
    public class SimpleTag
    {
        /// <summary>
        /// Tag text and how often it is used.
        /// </summary>
        public string tag;
        public int count;
    }
}
