#pragma warning disable 1591

namespace mshtml {

	using System.Runtime.InteropServices;

	// Summary:
	//     Base interface of IHTMLDocument2; nothing here calls its members.
	[TypeIdentifier()]
	[Guid("626FC520-A41E-11CF-A731-00A0C9082637")]
	[ComImport()]
	public interface IHTMLDocument {
	}
}
