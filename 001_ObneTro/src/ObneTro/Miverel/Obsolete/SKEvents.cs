/*
 * Serializable event records per theme cluster, with an abstract list type and three subclasses
 * that add nothing. SKEvents keeps the event list and eTag in saved data. Listeners, pending
 * cluster requests and the event limit are marked NonSerialized, so they stay out of it.
 * ClusterRequestData counts answers against its list of cluster codes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ObneTro.Miverel.Application.State;

namespace ObneTro.Miverel.Obsolete
{
    [Serializable]
    public class SKEvent
    {
        public Theme cluster;
        public string eTag;
        public long lastVote;
        public long voteCount;
        public bool steady = false;
        bool updateRequestIsRunning;
    }

    [Serializable]
    public abstract class SKEvents
    {
        /// <summary>
        /// Returns a new array each time, so callers cannot add to or remove from skEvents through
        /// it.
        /// </summary>
        public SKEvent[] Events => skEvents.ToArray();

        private class ClusterRequestData
        {
            private List<string> clusterCodes;
            private Action<List<string>> callback;
            private int receivedRequests;

            public ClusterRequestData(List<string> clusterCodes, Action<List<string>> callback)
            {
                this.clusterCodes = clusterCodes;
                this.callback = callback;
            }

            /// <summary>
            /// True once RequestReceived has been called once per cluster code. With an empty list
            /// it is true at once, and extra calls push the count past the size, so it becomes
            /// false again.
            /// </summary>
            public bool Done => this.clusterCodes.Count == receivedRequests;

            public Action<List<string>> Callback => callback;

            public List<string> ClusterCodes => clusterCodes;

            public void RequestReceived()
            {
                receivedRequests++;
            }
        }

        public string eTag;
        public List<SKEvent> skEvents = new List<SKEvent>();

        [NonSerialized]
        private List<ISkEventListUpdateListener> updateListener = new List<ISkEventListUpdateListener>();

        [NonSerialized]
        private List<KeyValuePair<int, ClusterRequestData>> clusterInformationRequests = new List<KeyValuePair<int, ClusterRequestData>>();

        [NonSerialized]
        int savedEventLimit = 250;
    }

    [Serializable]
    public class SKLastEvents : SKEvents
    {
    }
    [Serializable]
    public class SKNearbyEvents : SKEvents
    {
    }
    [Serializable]
    public class SKPopularEvents : SKEvents
    {

    }
}
