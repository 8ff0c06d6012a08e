using System.Collections.Generic;

namespace UISketch.Model
{
    /// <summary>
    /// Used to fetch templates based on search terms.
    /// </summary>
    public interface ISketchTemplateManager
    {
        /// <summary>
        ///     Returns a list of ISketchTemplateItem objects that are an exact match for the searchphrase.
        /// </summary>
        IEnumerable<ISketchTemplateItem> ExactMatches(string searchPhrase);

        /// <summary>
        ///     Returns a list of ISketchTemplateItem objects that are a partial match for the searchphrase.
        /// </summary>
        IEnumerable<ISketchTemplateItem> PartialMatches(string searchPhrase);

        /// <summary>
        ///     Returns a ISketchTemplateItem with an exact match to the identifier given, or null if it does not exist.
        /// </summary>
        ISketchTemplateItem ItemWithIdentifier(string identifier);
    }

    /// <summary>
    /// A template is an item that the TemplateManager can search on and returns for code to use.  It exposes an
    /// identifier, a name and the ISketchItem it represents.
    /// </summary>
    public interface ISketchTemplateItem
    {
        /// <summary>
        /// Template identifiers are strings, unlike ISketchItem.Identifier, which is an int.
        /// ItemWithIdentifier looks them up by exact match.
        /// </summary>
        string Identifier { get; }
        string Name { get; }
        /// <summary>
        /// This is the item the template stands for. To place a copy on a page, use
        /// CopyToContainer, which takes the new container.
        /// </summary>
        ISketchItem Template { get; }
    }
}
