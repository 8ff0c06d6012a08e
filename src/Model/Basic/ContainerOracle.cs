/*
 * Resolves change identifiers to objects inside one sketch item container and maps identifiers
 * one-to-one. FindTarget checks the container itself first and then its OwnedTargets in order. The
 * equivalence map treats every Guid as equivalent only to itself, and its reverse map is the same
 * object.
 */
using System;
using UISketch.Changes.Interface;

namespace UISketch.Model.Basic
{
    class ContainerOracle : IChangeOracle, IChangeEquivalenceMap
    {
        private readonly ISketchItemContainer m_Container;

        public ContainerOracle( ISketchItemContainer container )
        {
            if ( container == null )
            {
                throw new ArgumentNullException( "container" );
            }

            this.m_Container = container;

        }

        #region IChangeOracle implementation

        public IChangeable FindTarget( Guid changeIdentifier )
        {
            // An empty Guid is treated as addressing the container itself.
            if ( changeIdentifier == Guid.Empty || changeIdentifier == this.m_Container.ChangeIdentifier )
            {
                return this.m_Container;
            }

            foreach ( IChangeable item in this.m_Container.OwnedTargets )
            {
                if ( item.ChangeIdentifier == changeIdentifier )
                {
                    return item;
                }
            }

            // Returns null when neither the container nor any owned target carries the identifier.
            return null;
        }

        #endregion

        #region IChangeEquivalenceMap implementation

        public bool Equivalent( Guid changeableGuid, Guid changeGuid )
        {
            return changeGuid == changeableGuid;
        }

        public Guid EquivalentGuid( Guid guid )
        {
            return guid;
        }

        public IChangeEquivalenceMap ReverseMap
        {
            get { return this; }
        }

        #endregion
    }
}
