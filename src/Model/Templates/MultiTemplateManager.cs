/*
 * Combines several template managers into one, so searches return results from all of them and
 * each result can later be found again by its identifier. Every result is wrapped in
 * MultiTemplateItem, which prefixes the inner identifier with its manager's position in the list
 * and an underscore. ItemWithIdentifier splits that prefix off to route the lookup back to the
 * same manager. The list order fixed at construction therefore decides both the order of results
 * and what each prefix means.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace UISketch.Model.Templates
{
    /// <summary>
    /// Combining template manager
    /// </summary>
    internal sealed class MultiTemplateManager : ISketchTemplateManager
    {
        #region Private members
        private readonly List<ISketchTemplateManager> m_Managers = new List<ISketchTemplateManager>();
        #endregion

        #region Constructors
        public MultiTemplateManager(IEnumerable<ISketchTemplateManager> managers)
        {
            if (managers == null)
            {
                throw new ArgumentNullException("managers");
            }

            // The managers are copied into a private list, so later changes to the passed sequence
            // can't shift the indexes already built into identifiers.
            m_Managers.AddRange(managers);
        }
        #endregion

        #region ISketchTemplateManager implementation
        public IEnumerable<ISketchTemplateItem> ExactMatches(string searchPhrase)
        {
            // Results are grouped by manager in list order, and a manager returning null is
            // skipped; as an iterator, nothing runs until the caller enumerates.
            for (int managerId = 0; managerId < this.m_Managers.Count; ++managerId)
            {
                IEnumerable<ISketchTemplateItem> matches = this.m_Managers[managerId].ExactMatches(searchPhrase);
                if (matches != null)
                {
                    foreach (ISketchTemplateItem item in matches)
                    {
                        yield return new MultiTemplateItem(item, managerId);
                    }
                }
            }
        }

        public IEnumerable<ISketchTemplateItem> PartialMatches(string searchPhrase)
        {
            for (int managerId = 0; managerId < this.m_Managers.Count; ++managerId)
            {
                IEnumerable<ISketchTemplateItem> matches = this.m_Managers[managerId].PartialMatches(searchPhrase);
                if (matches != null)
                {
                    foreach (ISketchTemplateItem item in matches)
                    {
                        yield return new MultiTemplateItem(item, managerId);
                    }
                }
            }
        }

        public ISketchTemplateItem ItemWithIdentifier(string identifier)
        {
            if (String.IsNullOrEmpty(identifier) == true)
            {
                return null;
            }

            // Look for the _ delimiter
            int separatorIndex = -1;
            // Splits at the first underscore only, so inner identifiers may themselves contain
            // underscores: "0_a_b" routes "a_b" to manager 0.
            for (int idx = 0; idx < identifier.Length; ++idx)
            {
                if (identifier[idx] == '_')
                {
                    separatorIndex = idx;
                    break;
                }
            }
            if (separatorIndex < 0)
            {
                return null;
            }

            // Split the string
            string managerName = identifier.Substring(0, separatorIndex);
            string templateIdentifier = identifier.Substring(separatorIndex + 1);

            // Find the manager Id
            int managerId;
            if (int.TryParse(managerName, out managerId) == false)
            {
                return null;
            }
            // A prefix such as "-1", or one equal to the manager count, parses but names no
            // manager, so it gives null instead of an index error.
            if (managerId < 0 || managerId >= this.m_Managers.Count)
            {
                return null;
            }

            ISketchTemplateItem foundItem = this.m_Managers[managerId].ItemWithIdentifier(templateIdentifier);
            if (foundItem == null)
            {
                return null;
            }

            // Rewrapping keeps the returned identifier in prefixed form, so looking up "1_7"
            // yields an item whose Identifier is again "1_7".
            return new MultiTemplateItem(foundItem, managerId);
        }
        #endregion

        #region MultiTemplateItem
        private sealed class MultiTemplateItem : ISketchTemplateItem
        {
            #region Private members
            private readonly ISketchTemplateItem m_SourceItem;
            private readonly int m_ManagerId;
            #endregion

            #region Constructor
            public MultiTemplateItem(ISketchTemplateItem sourceItem, int managerId)
            {
                // A manager whose results contain null makes this throw while the caller is
                // enumerating the search.
                if (sourceItem == null)
                {
                    throw new ArgumentNullException("sourceItem");
                }

                m_SourceItem = sourceItem;
                m_ManagerId = managerId;
            }
            #endregion

            #region ISketchTemplateItem implementation
            public string Identifier
            {
                // For example, manager 1 and inner identifier "7" give "1_7", which
                // ItemWithIdentifier resolves back to manager 1 and "7".
                get { return m_ManagerId.ToString(CultureInfo.InvariantCulture) + "_" + m_SourceItem.Identifier; }
            }

            public string Name
            {
                get { return m_SourceItem.Name; }
            }

            public ISketchItem Template
            {
                get { return m_SourceItem.Template; }
            }
            #endregion

        }
        #endregion
    }
}
