using System;
using System.Collections.Generic;
using System.Linq;
using UISketch.Changes.Interface;

namespace UISketch.Changes
{
    // Represents a sequence of maps that are executed one after another
    internal sealed class EquivalenceMapSequence : IChangeEquivalenceMap
    {
        #region Constructor(s)

        // Constructs a new map from a set of maps
        public EquivalenceMapSequence(params IChangeEquivalenceMap[] sequence)
        {
            // Nested sequences are inlined so lookup stays a single flat pass.
            m_Sequence = new List<IChangeEquivalenceMap>(sequence.Length);

            // Flatten the hierarchy a bit
            foreach (IChangeEquivalenceMap map in sequence)
            {
                EquivalenceMapSequence mapSequence = map as EquivalenceMapSequence;
                if (mapSequence != null)
                    foreach (var innerMap in mapSequence.m_Sequence)
                        m_Sequence.Add(innerMap);
                else
                    m_Sequence.Add(map);
            }
        }
        #endregion

        #region Public API

        #region IChangeEquivalenceMap

        // Returns the equivalent GUID to the one specified in the map
        public Guid EquivalentGuid(Guid guid)
        {
            Guid currentGuid = guid;
            foreach (IChangeEquivalenceMap map in m_Sequence)
            {
                // Once a step yields Guid.Empty the lookup has no equivalent, and later maps are
                // not consulted.
                if (currentGuid == Guid.Empty)
                    break;
                currentGuid = map.EquivalentGuid(currentGuid);
            }

            return currentGuid;
        }

        // Returns an equivalence map that does reverse operation to this map
        public IChangeEquivalenceMap ReverseMap
        {
            get 
            {
                // Create a new map that has an opposite sequence
                if (m_Reverse == null)
                {
                    // The reverse applies each map's reverse in the opposite order. For example,
                    // [A, B] becomes [B⁻¹, A⁻¹]. It is built once and cached.
                    var newSequence = new IChangeEquivalenceMap[m_Sequence.Count];

                    for (int i = 0; i < m_Sequence.Count; i++)
                        newSequence[m_Sequence.Count - 1 - i] = m_Sequence[i].ReverseMap;
                    m_Reverse = new EquivalenceMapSequence(newSequence);
                }

                return m_Reverse; 
            }
        }
        #endregion
        #endregion

        #region Instance data

        // Original sequence
        private readonly List<IChangeEquivalenceMap> m_Sequence;

        // Reverse sequence
        private EquivalenceMapSequence m_Reverse;

        #endregion
    }
}
