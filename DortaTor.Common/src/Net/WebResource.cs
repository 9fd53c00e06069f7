/*
 * Holds a name, a description and a URI for an external resource, all set once in the constructor
 * and exposed read-only.
 */
using System;

namespace DortaTor.Common.Net {
	public class WebResource : IExternalResource {
		// Fields

		private string _name;
		private string _description;
		private Uri _resourceUri;

		// Constructors

		public WebResource (string name, string description, Uri resourceUri) {
			_name = name;
			_description = description;
			_resourceUri = resourceUri;
		}

		// Properties

		public Uri ResourceUri { get { return _resourceUri; } }

		#region IDisplayInfo Members
		
		public string Name { get { return _name; } }
		public string Description { get { return _description; } }

		#endregion
	}
}
