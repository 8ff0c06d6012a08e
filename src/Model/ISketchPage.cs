/*
 * Defines a sketch page: a container of sketch items that also has a name, style, identifier,
 * parent and template pages, change manager and owning document.
 */
using System.ComponentModel;
using UISketch.Changes.Interface;

namespace UISketch.Model
{
    public interface ISketchPage : ISketchItemContainer, IChangeable, IChangePropagator, INotifyPropertyChanged
    {
        string Name { get; set; }
        string Style { get; set; }
        int Identifier { get; }

        ISketchPage Parent { get; set; }
        ISketchPage Template { get; set; }
        
        IChangeManager ChangeManager { get; }
        ISketchDocument Document { get; }
    }
}
