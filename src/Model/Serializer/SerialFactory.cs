namespace UISketch.Model.Serializer {
	/// <summary>
	/// Provides factory accessor for the project.
	/// </summary>
	internal static class SerialFactory {
		/// <summary>
		/// Get the current default serializer
		/// </summary>
		public static ISketchSerializer DefaultSerializer {
			get {
				// A new serializer instance is returned on every access.
				return new XmlSerializer();
			}
		}
	}
}
