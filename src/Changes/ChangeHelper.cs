/*
 * Extension helpers for the change system. They test whether a change applies to any candidate,
 * and walk sketch container hierarchies up or down for a node whose change identifier the oracle
 * deems equivalent to a target. They also gather owned targets before splitting a change, and
 * compute undo and redo paths between two nodes of a change tree. Equivalence goes through the
 * oracle everywhere except the tree path code, which compares Guids directly.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UISketch.Changes.Interface;

namespace UISketch.Changes
{
    internal static class ChangeHelper
    {
        /// <summary>
        /// Returns true at the first candidate that accepts the change, and false for an empty
        /// sequence.
        /// </summary>
        public static bool AppliesTo(this IChange change, IEnumerable<IChangeable> candidates, IChangeOracle oracle)
        {
            foreach (var target in candidates)
                if (change.CanApplyTo(target, oracle))
                    return true;
            return false;
        }

        public static bool ContainedByChange(this UISketch.Model.ISketchItemContainer container, Guid target, IChangeOracle oracle)
        {
            // Checks the container itself first, then follows Container links upward, stopping at
            // the first node that is not an ISketchItem.
            var current = container;
            while (current != null)
            {
                if (oracle.Equivalent(current.ChangeIdentifier, target))
                    return true;
                var item = current as UISketch.Model.ISketchItem;
                current = item == null ? null : item.Container;
            }
            return false;
        }

        public static bool ContainsChange(this UISketch.Model.ISketchItemContainer container, Guid target, IChangeOracle oracle)
        {
            // Depth-first search downward using an explicit stack, starting with the container
            // itself, so nested items at any depth are checked.
            Stack<UISketch.Model.ISketchItemContainer> pending = new Stack<UISketch.Model.ISketchItemContainer>();
            pending.Push(container);
            while (pending.Count > 0)
            {
                var current = pending.Pop();
                if (oracle.Equivalent(current.ChangeIdentifier, target))
                    return true;
                foreach (var child in current.Items)
                    pending.Push(child);
            }
            return false;
        }

        public static bool OwnsChange(this IChangeable container, Guid target, IChangeOracle oracle)
        {
            foreach (var child in container.OwnedTargets)
                if (child != null && oracle.Equivalent(target, child.ChangeIdentifier))
                    return true;
            return false;
        }

        public static IChange[] Split(this ISplittableChange change, IEnumerable<IChangeable> targets, IChangeEquivalenceMap remap)
        {
            if (targets == null)
                throw new ArgumentNullException(nameof(targets));
            // Collects the identifiers of the targets' owned targets, not of the targets
            // themselves, skipping nulls; the set drops duplicates.
            var subTargets = new HashSet<Guid>();
            foreach (var c in targets)
                if (c != null)
                    foreach (var d in c.OwnedTargets)
                        if (d != null)
                            subTargets.Add(d.ChangeIdentifier);
            return change.Split(subTargets, remap);
        }

        public static IEnumerable<Guid> PathToRoot(this IChangeTree tree, Guid guid)
        {
            // Yields the node first, then its ancestors, stopping at the Guid.Empty that marks the
            // top.
            while (guid != Guid.Empty)
            {
                yield return guid;
                guid = tree.ParentChange(guid);
            }
        }

        public static void PathTo(this IChangeTree tree, Guid target, Guid source, out IEnumerable<Guid> undo, out IEnumerable<Guid> redo)
        {
            var pathFromSource = new List<Guid>(tree.PathToRoot(source));
            var pathFromTarget = new List<Guid>(tree.PathToRoot(target));

            // Strips shared ancestors from the root end of both paths. For example, source S→A→R
            // and target T→A→R leave undo [S] and redo [T].
            while (pathFromSource.Count > 0 && pathFromTarget.Count > 0
                && pathFromSource[pathFromSource.Count - 1] == pathFromTarget[pathFromTarget.Count - 1])
            {
                pathFromSource.RemoveAt(pathFromSource.Count - 1);
                pathFromTarget.RemoveAt(pathFromTarget.Count - 1);
            }

            undo = pathFromSource;
            // Undo climbs from the source upward; reversing the target path makes redo descend
            // from below the common ancestor down to the target.
            pathFromTarget.Reverse();
            redo = pathFromTarget;
        }
    }
}
