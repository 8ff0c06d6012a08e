/*
 * Keeps an undo history as a tree of recorded changes, plus a list of applied (active) changes
 * from oldest to newest and a redo stack of undone ones. AddChange wraps each change in a Change
 * node with a fresh ChangeId, links it below the newest active node or as a root, and clears the
 * redo stack. BeginGroup and EndGroup gather nested changes into ChangeSet objects that are
 * recorded as one step. Undo and Redo take the newest active or undone entry, while UndoOnly and
 * RedoOnly reverse or reapply a single change, possibly split per target or remapped through later
 * changes. When the active list stops matching one path of the tree, a partial-undo flag is set
 * and RewriteUndoTree later rebuilds that path, using the oracle from the constructor to resolve
 * targets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace UISketch.Changes
{
	sealed class ChangeManager : Interface.IChangeManager, Interface.IChangeOracle, Interface.IChangeEquivalenceMap, Interface.IChangeTree, Interface.IChangeStatus
	{
		#region ChangeId
		/// <summary>
		/// Value wrapper for a node key; equality and hash depend only on the Guid, so a new
		/// ChangeId built from a caller's Guid finds the stored node in m_Changes.
		/// </summary>
		private sealed class ChangeId
		{
			/// <summary>
			/// Shared id holding Guid.Empty, used as the ParentId of root nodes; its Guid is what
			/// ParentChange returns for a root.
			/// </summary>
			private static readonly ChangeId s_Empty = new ChangeId(Guid.Empty);

			private readonly Guid m_Guid;

			public ChangeId()
			{
				m_Guid = Guid.NewGuid();
			}

			public ChangeId(Guid guid)
			{
				m_Guid = guid;
			}

			public static ChangeId Empty { get { return s_Empty; } }

			public Guid Guid
			{
				get { return m_Guid; }
			}

			#region Equality
			public bool Equals(ChangeId other)
			{
				if (ReferenceEquals(null, other))
				{
					return false;
				}
				if (ReferenceEquals(this, other))
				{
					return true;
				}
				return other.m_Guid.Equals(m_Guid);
			}

			public override bool Equals(object obj)
			{
				if (ReferenceEquals(null, obj))
				{
					return false;
				}
				if (ReferenceEquals(this, obj))
				{
					return true;
				}
				if (obj.GetType() != typeof(ChangeId))
				{
					return false;
				}
				return Equals((ChangeId)obj);
			}

			public override int GetHashCode()
			{
				return m_Guid.GetHashCode();
			}
			#endregion				
		}
		#endregion

		#region Change
		/// <summary>
		/// Tree node around a recorded change: it forwards the IChange members to the wrapped
		/// change and adds an identifier plus parent and child links.
		/// </summary>
		private sealed class Change : Interface.ISplittableChange, Interface.IRemappingChange
		{
			private readonly ChangeId m_Identifier;
			private Interface.IChange m_Change;
			private List<ChangeId> m_ChildIds;

			public Change(Interface.IChange change)
			{
				if (change == null)
				{
					throw new ArgumentNullException("change");
				}
				m_Change = change;
				m_Identifier = new ChangeId();
			}

			/// <summary>
			/// Copies only the wrapped change; the copy gets a new identifier and no tree links.
			/// </summary>
			public Change(Change change)
			{
				if (change == null)
				{
					throw new ArgumentNullException("change");
				}
				m_Change = change.m_Change;
				m_Identifier = new ChangeId();
			}

			public bool Empty { get { return m_Change.Empty; } }

			public object Key { get { return m_Change.Key; } }

			public Guid Target { get { return m_Change.Target; } }

			public bool CanApplyTo(Interface.IChangeable target, Interface.IChangeOracle oracle)
			{
				return m_Change.CanApplyTo(target, oracle);
			}

			public void Perform(Interface.IChangeable target, Interface.IChangeOracle oracle)
			{
				m_Change.Perform(target, oracle);
			}

			public void Reverse(Interface.IChangeable target, Interface.IChangeOracle oracle)
			{
				m_Change.Reverse(target, oracle);
			}

			/// <summary>
			/// Delegates when the wrapped change can split itself. Otherwise the change is all or
			/// nothing: it is returned whole when it has no target, or when its target, remapped or
			/// as is, is among targets, and null means no part of it applies.
			/// </summary>
			public Interface.IChange[] Split(ICollection<Guid> targets, Interface.IChangeEquivalenceMap remap)
			{
				Interface.ISplittableChange spl = m_Change as Interface.ISplittableChange;
				if (spl != null)
				{
					return spl.Split(targets, remap);
				}
				if (Target == Guid.Empty)
				{
					return new Interface.IChange[] { m_Change };
				}
				if (remap != null && targets.Contains(remap.EquivalentGuid(Target)))
				{
					return new Interface.IChange[] { m_Change };
				}
				if (targets.Contains(Target))
				{
					return new Interface.IChange[] { m_Change };
				}
				return null;
			}

			public Interface.IChangeEquivalenceMap MapForTarget(Guid target, bool forward)
			{
				Interface.IRemappingChange rmp = m_Change as Interface.IRemappingChange;
				if (rmp == null)
				{
					return null;
				}
				return rmp.MapForTarget(target, forward);
			}

			/// <summary>
			/// A change that cannot remap itself splits into itself as the original part and an
			/// IdentityChange as the remapped part.
			/// </summary>
			public void RemapSplit(out Interface.IChange original, out Interface.IChange remapped)
			{
				Interface.IRemappingChange rmp = m_Change as Interface.IRemappingChange;
				if (rmp != null)
				{
					rmp.RemapSplit(out original, out remapped);
					return ;
				}
				original = m_Change;
				remapped = new IdentityChange();
			}

			/// <summary>
			/// The ChangeSet keeps the old change before the new one, and the node identifier stays
			/// the same, so the node keeps its place in the tree and in the active list.
			/// </summary>
			public void Merge(Interface.IChange mergeWith)
			{
				ChangeSet cs = new ChangeSet(Target);
				cs.AddChange(m_Change);
				cs.AddChange(mergeWith);
				m_Change = cs;
			}

			#region Identifier
			public ChangeId Identifier { get { return m_Identifier; } }
			#endregion

			#region Tree
			/// <summary>
			/// Empty until the node is linked below another one.
			/// </summary>
			public ChangeId ParentId { get; set; } = ChangeId.Empty;

			/// <summary>
			/// Created on first access, so every node reports an empty list rather than null.
			/// </summary>
			public List<ChangeId> ChildIds
			{
				get
				{
					if (m_ChildIds == null)
					{
						m_ChildIds = new List<ChangeId>();
					}
					return m_ChildIds;
				}
			}
			#endregion

			public Interface.IChange RepresentedChange
			{
				get { return m_Change; }
			}
			
			public override string ToString () 
			{
				return m_Change.ToString ();
			}
		}
		#endregion
		
		public ChangeManager(Interface.IChangeOracle oracle)
		{
			if (oracle == null) 
			{
				throw new ArgumentNullException ("oracle");
			}
			m_Oracle = oracle;
		}

		public Interface.IChangeable FindTarget(Guid changeIdentifier)
		{
			return m_Oracle.FindTarget(changeIdentifier);
		}

		/// <summary>
		/// Plain Guid equality; no mapping through the oracle is applied here.
		/// </summary>
		public bool Equivalent(Guid changeableGuid, Guid changeGuid)
		{
			return changeableGuid == changeGuid;
		}

		public Guid EquivalentGuid(Guid guid)
		{
			return m_Oracle.EquivalentGuid(guid);
		}

		public Interface.IChangeEquivalenceMap ReverseMap { get { return m_Oracle.ReverseMap; } }

		public event EventHandler TreeChanged;

		void OnTreeChanged()
		{
			EventHandler h = TreeChanged;
			if (h != null)
			{
				h(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Looks up by node identifier and returns the wrapped change, not the node; unknown ids
		/// give null.
		/// </summary>
		public Interface.IChange ChangeWithGuid(Guid identifier)
		{
			Change chg;
			if (m_Changes.TryGetValue(new ChangeId(identifier), out chg))
			{
				return chg.RepresentedChange;
			}
			return null;
		}

		/// <summary>
		/// Turns the active list back into a single chain of parent links after partial undos.
		/// </summary>
		public void FinaliseChanges()
		{
			if (m_PartialUndo)
			{
				RewriteUndoTree();
			}
		}

		/// <summary>
		/// The newest active entry reports MostRecent rather than Active; ids in neither list,
		/// unknown ones included, are Inactive.
		/// </summary>
		public Interface.ChangeStatus StatusForChange(Guid changeId)
		{
			if (m_ActiveChanges.Count > 0 && m_ActiveChanges[m_ActiveChanges.Count - 1].Guid == changeId)
			{
				return Interface.ChangeStatus.MostRecent;
			}
			foreach (ChangeId gd in m_ActiveChanges)
			{
				if (gd.Guid == changeId)
				{
					return Interface.ChangeStatus.Active;
				}
			}
			foreach (ChangeId gd in m_UndoneChanges)
			{
				if (gd.Guid == changeId)
				{
					return Interface.ChangeStatus.Undone;
				}
			}
			return Interface.ChangeStatus.Inactive;
		}
		
		public event EventHandler StatusChanged;
		
		public void OnStatusChanged()
		{
			EventHandler h = StatusChanged;
			if (h != null) 
			{
				h(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Folds newChange into the newest active change instead of recording a new step; with
		/// nothing active it is recorded as an ordinary step with an empty description.
		/// </summary>
		public void MergeChange(Interface.IChange newChange)
		{
			lock (m_Sync)
			{
				if (m_ActiveChanges.Count == 0)
				{
					AddChange(newChange, "");
					return;
				}
				Change prev = m_Changes[m_ActiveChanges[m_ActiveChanges.Count - 1]];
				// A node with children is not changed in place; instead a new node holding a
				// ChangeSet of both changes replaces the last active entry. That node keeps an
				// Empty parent and sits in no child list, which breaks the active chain, hence the
				// partial flag and a later rewrite.
				if (m_PartialUndo || prev.ChildIds.Count > 0) 
				{
					m_PartialUndo = true;
					ChangeSet cs = new ChangeSet (prev.Target);
					cs.AddChange (prev.RepresentedChange);
					cs.AddChange (newChange);
					Change nc = new Change(cs);
					m_Changes[nc.Identifier] = nc;
					m_ActiveChanges[m_ActiveChanges.Count - 1] = nc.Identifier;
				}
				else
				{
					prev.Merge (newChange);
				}
			}
		}

		public void AddChange(Interface.IChange newChange, string description)
		{
			lock (m_Sync)
			{
				// While a group is open the change only goes into the innermost ChangeSet; it
				// becomes a node when the outermost EndGroup records that set.
				if (m_ActiveGroups.Count > 0) 
				{
					m_ActiveGroups.Peek().AddChange(newChange);
					return;
				}
				Change chg = new Change(newChange);
				m_Changes.Add(chg.Identifier, chg);
				// Recording a new step discards the redo stack.
				m_UndoneChanges.Clear();
				// The rewrite replaces m_ActiveChanges, so the parent is read only afterwards and
				// the new node is linked below the newest entry of the rebuilt chain.
				if (m_PartialUndo)
				{
					RewriteUndoTree();
				}
				Change prev = null;
				if (m_ActiveChanges.Count != 0)
				{
					prev = m_Changes[m_ActiveChanges[m_ActiveChanges.Count - 1]];
					chg.ParentId = m_ActiveChanges[m_ActiveChanges.Count - 1];
				}
				else
				{
					chg.ParentId = ChangeId.Empty;
				}
				if (prev != null)
				{
					prev.ChildIds.Add(chg.Identifier);
				}
				else
				{
					m_RootChanges.Add(chg.Identifier);
				}
				m_ActiveChanges.Add(chg.Identifier);
				OnTreeChanged();
			}
		}
		
		/// <summary>
		/// Groups nest: each BeginGroup pushes a ChangeSet for the target's change identifier, and
		/// changes added until the matching EndGroup go into it.
		/// </summary>
		public void BeginGroup (Interface.IChangeable target)
		{
			if (target == null) {
				throw new ArgumentNullException ("target");
			}
			lock (m_Sync) {
				m_ActiveGroups.Push (new ChangeSet (target.ChangeIdentifier));
			}
		}
		
		public void EndGroup (string description)
		{
			if (m_ActiveGroups.Count == 0) {
				throw new InvalidOperationException ("Not defining a change group");
			}

			lock (m_Sync) {
				ChangeSet cs = m_ActiveGroups.Pop ();
				// The set is popped before this check, so AddChange sees no open group and records
				// it as one step; a nested set goes into its enclosing one instead.
				if (m_ActiveGroups.Count == 0) {
					AddChange (cs, description);
				} else {
					m_ActiveGroups.Peek ().AddChange (cs);
				}
			}
		}

		/// <summary>
		/// Returns Guid.Empty both for roots and for unknown ids.
		/// </summary>
		public Guid ParentChange(Guid change)
		{
			Change chg;
			if (m_Changes.TryGetValue(new ChangeId(change), out chg) && chg != null)
			{
				return chg.ParentId.Guid;
			}
			return Guid.Empty;
		}

		/// <summary>
		/// Guid.Empty, which names no node, lists the roots. The body runs only when the result is
		/// enumerated, so it reflects the tree at that moment.
		/// </summary>
		public IEnumerable<Guid> FollowingChanges(Guid change)
		{
			Change chg;
			if (m_Changes.TryGetValue(new ChangeId(change), out chg) && chg != null)
			{
				foreach (var id in chg.ChildIds)
				{
					yield return id.Guid;
				}
			}
			else if (change == Guid.Empty)
			{
				foreach (ChangeId id in m_RootChanges)
				{
					yield return id.Guid;
				}
			}
		}

		public IEnumerable<Guid> ActiveChanges
		{
			get
			{
				foreach (ChangeId id in m_ActiveChanges)
				{
					yield return id.Guid;
				}
			}
		}

		/// <summary>
		/// In partial mode the newest active change goes through UndoOnly with no target, which
		/// undoes it whole and recomputes the partial flag; otherwise it moves from the end of the
		/// active list to the redo stack and is reversed on its target.
		/// </summary>
		public bool Undo()
		{
			lock (m_Sync)
			{
				if (m_ActiveChanges.Count == 0)
				{
					return false;
				}
				if (m_PartialUndo)
				{
					return UndoOnly(m_ActiveChanges[m_ActiveChanges.Count - 1].Guid, Guid.Empty, true);
				}
				ChangeId id = m_ActiveChanges[m_ActiveChanges.Count - 1];
				Change chg = m_Changes[id];
				m_ActiveChanges.RemoveAt(m_ActiveChanges.Count - 1);
				m_UndoneChanges.Add(id);
				Interface.IChangeable target = FindTarget(chg.Target);
				chg.Reverse(target, this);
				OnStatusChanged();
				return true;
			}
		}

		public bool Redo()
		{
			lock (m_Sync)
			{
				if (m_UndoneChanges.Count == 0)
				{
					return false;
				}
				ChangeId id = m_UndoneChanges[m_UndoneChanges.Count - 1];
				Change chg = m_Changes[id];
				m_UndoneChanges.RemoveAt(m_UndoneChanges.Count - 1);
				// In partial mode the change is put back right after its parent, which keeps the
				// active list ordered by tree. The loop inserts after each match and keeps
				// scanning; a change whose parent is not active goes to the end.
				if (m_PartialUndo)
				{
					int idx;
					int count = m_ActiveChanges.Count;
					for (idx = 0; idx < m_ActiveChanges.Count; idx++)
					{
						if (object.Equals(chg.ParentId, m_ActiveChanges[idx]))
						{
							m_ActiveChanges.Insert(idx + 1, id);
						}
					}
					if (m_ActiveChanges.Count == count)
					{
						m_ActiveChanges.Add(id);
					}
				}
				else
				{
					m_ActiveChanges.Add(id);
				}
				// Inserting out of tree order can set or clear the partial flag, so it is
				// recomputed before the change is performed.
				UpdatePartialChangeStatus();
				Interface.IChangeable target = FindTarget(chg.Target);
				chg.Perform(target, this);
				OnStatusChanged();
				return true;
			}
		}

		/// <summary>
		/// Undoes one active change that need not be the newest; only quick mode is supported.
		/// Later active changes are walked from newest back to the chosen one, and each map they
		/// supply for target is chained into one map, newest first; its reverse map then translates
		/// ids for finding the target and splitting.
		/// </summary>
		public bool UndoOnly(Guid change, Guid target, bool quick)
		{
			lock (m_Sync)
			{
				if (!quick) 
				{
					throw new NotSupportedException ();
				}
				Interface.IChangeEquivalenceMap map = null;
				Interface.IChangeEquivalenceMap remap = null;
				List<int> equivChanges = new List<int>();
				int idx = -1;
				for (int i = m_ActiveChanges.Count - 1; i >= 0; i--) 
				{
					if (m_ActiveChanges[i].Guid == change)
					{
						idx = i;
						break;
					}
					var chg = m_Changes[m_ActiveChanges[i]];
					var mp = chg.MapForTarget(target, false);
					if (mp != null) 
					{
						equivChanges.Add(i);
						if (map == null) 
						{
							map = mp;
						}
						else 
						{
							map = new EquivalenceMapSequence(map, mp);
						}
					}
				}
				// The change is not in the active list.
				if (idx == -1)
				{
					return false;
				}
				if (map != null)
				{
					remap = map.ReverseMap;
				}
				ChangeId id = m_ActiveChanges[idx];
				Change undoChange;
				if (!m_Changes.TryGetValue(id, out undoChange) || undoChange == null)
				{
					return false;
				}
				System.Diagnostics.Trace.WriteLine(string.Format("Undo only: {0}", undoChange));
				Interface.IChangeable changeable;
				if (map == null)
				{
					changeable = FindTarget(undoChange.Target);
				}
				else
				{
					System.Diagnostics.Trace.WriteLine("(Remapped)");
					changeable = FindTarget(remap.EquivalentGuid(undoChange.Target));
				}
				// With a target the change is cut down to the part that concerns that target;
				// without one it is undone whole.
				Interface.IChange[] splitChanges;
				if (target != Guid.Empty) 
				{
					splitChanges = ChangeHelper.Split (undoChange, new Interface.IChangeable[] { FindTarget(target) }, remap);
				}
				else 
				{
					splitChanges = new ChangeManager.Change[] { undoChange };
				}
				if (splitChanges == null || splitChanges.Length == 0) 
				{
					return false;
				}
				// Under a remap the result is rebuilt as two parts: the first split part wrapped
				// to use remapped ids, which is undone, and the whole original wrapped as
				// RemappedUndone, which stays active.
				if (remap != null)
				{
					splitChanges = new Interface.IChange[] { splitChanges[0], undoChange };
					splitChanges[0] = new RemappedChange(splitChanges[0], remap);
					splitChanges[1] = new RemappedUndone(undoChange, remap);
				}
				// One part means the whole change moves to the redo stack. Otherwise part 1 stays
				// active in place of the original and part 0 is undone; both new nodes have no
				// tree links and are marked orphaned, which keeps the partial flag set until
				// RewriteUndoTree links the active one and drops the other.
				if (splitChanges.Length == 1)
				{
					m_ActiveChanges.RemoveAt (idx);
					m_UndoneChanges.Add (id);
				}
				else
				{
					System.Diagnostics.Trace.WriteLine(string.Format("Not undoing: {0}", splitChanges[1]));
					System.Diagnostics.Trace.WriteLine(string.Format("Undo only split: {0}", splitChanges[0]));
					Change kept = new Change (splitChanges[1]);
					undoChange = new Change (splitChanges[0]);
					m_Changes.Add (kept.Identifier, kept);
					m_Changes.Add (undoChange.Identifier, undoChange);
					m_OrphanedChanges.Add (kept.Identifier);
					m_OrphanedChanges.Add (undoChange.Identifier);
					m_ActiveChanges[idx] = kept.Identifier;
					m_UndoneChanges.Add (undoChange.Identifier);
				}
				// Reverses through m_Oracle directly, whereas Undo and Redo pass this manager.
				undoChange.Reverse(changeable, m_Oracle);
				UpdatePartialChangeStatus();
				OnStatusChanged();
				return true;
			}
		}

		/// <summary>
		/// Reapplies one child of the newest active change, or one root when nothing is active; any
		/// other change, or any non-empty target, returns false.
		/// </summary>
		public bool RedoOnly(Guid change, Guid target)
		{
			if (target != Guid.Empty)
			{
				return false;
			}
			IEnumerable<Guid> futures;
			if (m_ActiveChanges.Count == 0) 
			{
				futures = FollowingChanges (Guid.Empty);
			} 
			else 
			{
				futures = FollowingChanges (m_ActiveChanges[m_ActiveChanges.Count - 1].Guid);
			}
			bool found = false;
			foreach (Guid key in futures) 
			{
				if (key == change)
				{
					found = true;
					break;
				}
			}
			if (!found)
			{
				return false;
			}
			// In partial mode the rewrite first makes the active list a single path; it also
			// empties the redo stack.
			if (m_PartialUndo)
			{
				RewriteUndoTree ();
			}
			Change chg;
			if (!m_Changes.TryGetValue(new ChangeId(change), out chg) || chg == null)
			{
				return false;
			}
			Interface.IChangeable changeable = FindTarget(chg.Target);
			chg.Perform(changeable, this);
			m_ActiveChanges.Add(chg.Identifier);
			// Redoing the change on top of the redo stack just pops it; taking any other branch
			// clears the whole redo stack.
			if (m_UndoneChanges.Count > 0 && object.Equals(m_UndoneChanges[m_UndoneChanges.Count - 1], chg.Identifier))
			{
				m_UndoneChanges.RemoveAt(m_UndoneChanges.Count - 1);
			}
			else
			{
				m_UndoneChanges.Clear();
			}
			UpdatePartialChangeStatus();
			OnStatusChanged();
			return true;
		}

		/// <summary>
		/// Walks active changes from newest to oldest and returns the first that can apply to the
		/// target. Each newer change that remaps ids for the target adds its map to a growing
		/// chain, and older changes are tested through a RemapOracle over that chain. Returns
		/// Guid.Empty when the target is not found or no change applies.
		/// </summary>
		public Guid MostRecentChangeForTarget(Guid target)
		{
			Interface.IChangeable changeable = FindTarget(target);
			if (changeable == null)
			{
				return Guid.Empty;
			}
			Interface.IChangeOracle oracle = this;
			Interface.IChangeEquivalenceMap remap = null;
			for (int i = m_ActiveChanges.Count - 1; i >= 0; i--)
			{
				Change chg = m_Changes[m_ActiveChanges[i]];
				if (chg.CanApplyTo(changeable, oracle))
				{
					return m_ActiveChanges[i].Guid;
				}
				Interface.IChangeEquivalenceMap map = chg.MapForTarget(target, false);
				if (map != null)
				{
					if (remap == null)
					{
						remap = map;
					}
					else
					{
						remap = new EquivalenceMapSequence(remap, map);
					}
					oracle = new RemapOracle(this, remap);
				}
			}
			return Guid.Empty;
		}

		/// <summary>
		/// The flag holds while any orphan exists or some active entry's parent is not the entry
		/// before it; the first entry's parent is not checked. With actives A, B, C where C's
		/// parent is A, the check fails at index 2 and the flag is set.
		/// </summary>
		void UpdatePartialChangeStatus()
		{
			lock (m_Sync)
			{
				m_PartialUndo = false;
				if (m_OrphanedChanges.Count > 0)
				{
					m_PartialUndo = true;
					return;
				}
				for (int i = 1; i < m_ActiveChanges.Count; i++)
				{
					Change chg = m_Changes[m_ActiveChanges[i]];
					if (!object.Equals (chg.ParentId, m_ActiveChanges[i - 1]))
					{
						m_PartialUndo = true;
						return;
					}
				}
			}
		}
		
		/// <summary>
		/// Keeps the leading active entries that already form a linked chain free of orphans, at
		/// most all but the last entry. Each later entry is appended under the previous one, as a
		/// fresh copy with a new id unless it is an orphan, which is linked as it is. Copies leave
		/// the original nodes and their old branch in the tree.
		/// </summary>
		void RewriteUndoTree()
		{
			lock (m_Sync)
			{
				UpdatePartialChangeStatus();
				if (!m_PartialUndo)
				{
					return;
				}
				int rewriteFrom = 0;
				Change prev = null;
				int index;
				Change chg;
				Change rewritten;
				// rewriteFrom ends as the index of the first broken link (the orphan's own index when
				// the link breaks after an orphan), or as the last index if no link is broken. With
				// three actives and no break, rewriteFrom is 2, so only the last entry is copied.
				for(index = 1; index < m_ActiveChanges.Count; index++)
				{
					chg = m_Changes[m_ActiveChanges[index]];
					rewriteFrom = m_OrphanedChanges.Contains(m_ActiveChanges[index - 1]) ? index - 1 : index;
					if (!object.Equals(chg.ParentId, m_ActiveChanges[index - 1]) || m_OrphanedChanges.Contains(m_ActiveChanges[index - 1]))
					{
						break;
					}
				}
				List<ChangeId> actives = m_ActiveChanges.GetRange(0, rewriteFrom);
				if (rewriteFrom > 0)
				{
					prev = m_Changes[m_ActiveChanges[rewriteFrom - 1]];
				}
				for (index = rewriteFrom; index < m_ActiveChanges.Count; index++)
				{
					chg = m_Changes[m_ActiveChanges[index]];
					if (m_OrphanedChanges.Contains(chg.Identifier))
					{
						rewritten = chg;
						m_OrphanedChanges.Remove(chg.Identifier);
					}
					else
					{
						rewritten = new Change(chg.RepresentedChange);
						m_Changes[rewritten.Identifier] = rewritten;
					}
					if (prev != null)
					{
						rewritten.ParentId = prev.Identifier;
						prev.ChildIds.Add(rewritten.Identifier);
					}
					else
					{
						m_RootChanges.Add(rewritten.Identifier);
					}
					actives.Add(rewritten.Identifier);
					prev = rewritten;
				}
				// Orphans still left were not in the active list, such as the undone half of an
				// UndoOnly split; they are dropped from the node map, and the redo stack that
				// could reach them is cleared below.
				foreach (ChangeId change in m_OrphanedChanges)
				{
					m_Changes.Remove(change);
				}
				m_OrphanedChanges.Clear();
				m_ActiveChanges = actives;
				m_UndoneChanges.Clear();
				OnTreeChanged();
			}
		}
		
		/// <summary>
		/// Every node by identifier, including superseded ones still in the tree.
		/// </summary>
		readonly Dictionary<ChangeId, Change> m_Changes = new Dictionary<ChangeId, Change>();
		/// <summary>
		/// Nodes with no parent, in the order they were linked.
		/// </summary>
		readonly List<ChangeId> m_RootChanges = new List<ChangeId>();
		/// <summary>
		/// Applied changes, oldest first; RewriteUndoTree replaces the list as a whole.
		/// </summary>
		List<ChangeId> m_ActiveChanges = new List<ChangeId>();
		/// <summary>
		/// Redo stack; the last entry is redone next.
		/// </summary>
		readonly List<ChangeId> m_UndoneChanges = new List<ChangeId>();
		/// <summary>
		/// Set when the active list is not a single parent-to-child chain or orphans exist; while
		/// set, Undo, AddChange, MergeChange, Redo and RedoOnly take their tree-aware paths.
		/// </summary>
		bool m_PartialUndo;
		/// <summary>
		/// Nodes made by UndoOnly splits that are not yet linked into the tree.
		/// </summary>
		readonly HashSet<ChangeId> m_OrphanedChanges = new HashSet<ChangeId>();
		readonly object m_Sync = new object();
		/// <summary>
		/// Open groups, innermost on top.
		/// </summary>
		readonly Stack<ChangeSet> m_ActiveGroups = new Stack<ChangeSet>();
		readonly Interface.IChangeOracle m_Oracle;
	}
}
