/*
 * Treats each page of one sketch document as a template, found by its name and identified by its
 * page identifier as decimal text. Searches compare lowercase names and skip pages that have no
 * items. Exact and partial results never overlap, since the partial search excludes any name that
 * starts with the phrase.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UISketch.Model.Templates
{
    /// <summary>
    /// ISketchDocument-based template manager
    /// </summary>
    internal sealed class DocumentTemplateManager : ISketchTemplateManager
    {
        #region Private members
        private readonly ISketchDocument m_Document;
        #endregion

        #region Constructors
        public DocumentTemplateManager(ISketchDocument document)
        {
            if (document == null)
            {
                throw new ArgumentNullException("document");
            }
            m_Document = document;
        }
        #endregion

        #region ISketchTemplateManager implementation
        /// <summary>
        /// Despite the name this is a prefix match: the phrase "but" finds "Button" but not "Radio
        /// button". As an iterator, this method throws on a null phrase only once enumeration
        /// begins.
        /// </summary>
        public IEnumerable<ISketchTemplateItem> ExactMatches(string searchPhrase)
        {
            searchPhrase = searchPhrase.ToLowerInvariant();
            // See if there's an exact match
            foreach (ISketchPage page in m_Document.Pages)
            {
                if (page.Items.Count() != 0 &&
                    page.Name.ToLowerInvariant().StartsWith(searchPhrase))
                {
                    yield return new PageTemplateItem(page, page.Identifier.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        public IEnumerable<ISketchTemplateItem> PartialMatches(string searchPhrase)
        {
            searchPhrase = searchPhrase.ToLowerInvariant();
            // See if there are inexact matches
            foreach (ISketchPage page in m_Document.Pages)
            {
                // Matches names that contain the phrase anywhere except at the start, so "but"
                // finds "Radio button" here while "Button" comes from ExactMatches.
                if (page.Items.Count() != 0 &&
                    page.Name.ToLowerInvariant().StartsWith(searchPhrase) == false &&
                    page.Name.ToLowerInvariant().Contains(searchPhrase) == true)
                {
                    yield return new PageTemplateItem(page, page.Identifier.ToString(CultureInfo.InvariantCulture));
                }
            }
        }

        public ISketchTemplateItem ItemWithIdentifier(string identifier)
        {
            int id;
            // The identifier is the page identifier as decimal text, as the two searches produce
            // it; text that is not an integer, or that names no page, gives null.
            if (int.TryParse(identifier, out id))
            {
                ISketchPage page = m_Document.PageWithId(id);
                if (page != null)
                {
                    return new PageTemplateItem(page, id.ToString(CultureInfo.InvariantCulture));
                }
            }

            return null;
        }
        #endregion

    }
}
