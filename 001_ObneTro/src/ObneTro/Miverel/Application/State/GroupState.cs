/*
 * Serializable container for the list of groups, starting empty.
 */
using System;
using System.Collections.Generic;


namespace ObneTro.Miverel.Application.State
{
    [Serializable]
    public class GroupState
    {
        public List<Group> groups = new List<Group>();
    }
}
