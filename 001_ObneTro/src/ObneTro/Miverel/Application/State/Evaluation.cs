/*
 * Defines serializable evaluation records and a set that groups them. EvaluationSet.FromJson turns
 * a JSON array string into a list of Evaluation items through Util.GetJsonArray.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Serialization;
using ObneTro.Lib.Unity.Pattern;
using ObneTro.Lib.Utility;


namespace ObneTro.Miverel.Application.State
{
    [Serializable]
    public class Evaluation : JsonObject
    {
        public string head;
        public string data;
        public string type;
        /// <summary>
        /// Data saved under the old name resultType still loads into evaluationType.
        /// </summary>
        [FormerlySerializedAs("resultType")]
        public EvaluationType evaluationType;
        public int position;
        public string identifier;
        public string clusterCode;
    }

    [Serializable]
    public class EvaluationSet
    {
        public List<Evaluation> evaluations;
        public string clusterCode;

        /// <summary>
        /// Only evaluations is filled, so clusterCode on the returned set stays null.
        /// </summary>
        public static EvaluationSet FromJson(string data) => new EvaluationSet
        {
            evaluations = Util.GetJsonArray<Evaluation>(data).ToList(),
        };
    }
}
