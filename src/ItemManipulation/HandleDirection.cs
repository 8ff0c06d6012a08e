namespace UISketch.ItemManipulation
{
    /// <summary>
    /// Points of the compass; corners and sides of manipulation regions.
    /// </summary>
    public enum HandleDirection
    {
        /// <summary>
        /// The values run clockwise from the top-left corner, so code that depends on their numbers
        /// also depends on this order.
        /// </summary>
        TopLeft,
        Top,
        TopRight,
        Right,
        BottomRight,
        Bottom,
        BottomLeft,
        Left
    }

    /// <summary>
    /// Describes where properties windows should be placed relative to box representations
    /// of items.
    /// </summary>
    public enum PropertiesOrientation
    {
        /// <summary>
        /// Above the box representation.
        /// </summary>
        Above,
        /// <summary>
        /// Below the box representation.
        /// </summary>
        Below
    }
}
