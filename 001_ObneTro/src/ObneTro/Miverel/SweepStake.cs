using System;
using UnityEngine;

namespace ObneTro.Miverel
{
    /// <summary>
    /// Class offers interface for sweepstake elements
    /// </summary>
    [System.Serializable]
    public class SweepStake
    {
        public string code;
        public string url;
        public int userId;

        /// <summary>
        /// Takes json string and converts it to a SweepStake object
        /// 
        /// @param json-string data string
        /// @return           return SweepStake object
        /// </summary>
        public static SweepStake FromJson(string data)
        {
            // Keys absent from data leave fields at null or 0.
            return JsonUtility.FromJson<SweepStake>(data);
        }
    }
}
