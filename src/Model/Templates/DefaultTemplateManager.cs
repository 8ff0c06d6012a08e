/*
 * Supplies the built-in templates that ship as an application resource. The static constructor
 * runs once, before the class is first used, reads that resource through the default serializer
 * and wraps the resulting document in a DocumentTemplateManager. That manager is held in a static
 * field shared by every instance. Each lookup forwards to it, or gives empty or null results when
 * it was never created.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Resources;

namespace UISketch.Model.Templates
{
    /// <summary>
    /// Default implementation of a template manager.
    /// </summary>
    internal sealed class DefaultTemplateManager : ISketchTemplateManager
    {
        #region Private members
        private static ISketchTemplateManager s_DefaultTemplates;
        #endregion

        #region Constructor
        static DefaultTemplateManager()
        {
            StreamResourceInfo defaultTemplatesStream = System.Windows.Application.GetResourceStream(new Uri("/Templates/templates.uisketch", UriKind.Relative));

            // A missing resource leaves s_DefaultTemplates null, and every lookup below then gives
            // empty or null results instead of throwing.
            if (defaultTemplatesStream == null)
            {
                return;
            }

            // A parse failure here throws inside the static constructor, which surfaces as a
            // TypeInitializationException on the first use of the class.
            ISketchDocument document = Serializer.SerialFactory.DefaultSerializer.Read(defaultTemplatesStream.Stream);

            if (document == null)
            {
                return;
            }

            s_DefaultTemplates = new DocumentTemplateManager(document);
        }
        #endregion

        #region ISketchTemplateManager implementation

        public IEnumerable<ISketchTemplateItem> ExactMatches(string searchPhrase)
        {
            if (s_DefaultTemplates != null)
            {
                return s_DefaultTemplates.ExactMatches(searchPhrase);
            }
            // A fresh empty array lets callers enumerate the result without checking for null.
            return new ISketchTemplateItem[] { }; // None found
        }

        public IEnumerable<ISketchTemplateItem> PartialMatches(string searchPhrase)
        {
            if (s_DefaultTemplates != null)
            {
                return s_DefaultTemplates.PartialMatches(searchPhrase);
            }
            return new ISketchTemplateItem[] { }; // None found

        }

        public ISketchTemplateItem ItemWithIdentifier(string identifier)
        {
            if (s_DefaultTemplates != null)
            {
                return s_DefaultTemplates.ItemWithIdentifier(identifier);
            }
            return null;
        }
        #endregion

    }
}
