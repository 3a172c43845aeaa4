/*
 * Serializable container holding a list of evaluation sets, starting empty.
 */
using System;
using System.Collections.Generic;


namespace ObneTro.Miverel.Application.State
{
    [Serializable]
    public class EvaluationState
    {
        public List<EvaluationSet> evaluations = new List<EvaluationSet>();
    }
}
