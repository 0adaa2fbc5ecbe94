#pragma warning disable 1591

namespace mshtml {
	
	using System;
	using System.Runtime.CompilerServices;
	using System.Runtime.InteropServices;
	
	
	// Summary:
	//     The IHTMLDocument2 interface exposes additional methods and properties that
	//     are used to access the object model of a document.
	[TypeIdentifier()]
	[Guid("332C4425-26CB-11D0-B483-00C04FD90119")]
	[ComImport()]
	public interface IHTMLDocument2 :
		IHTMLDocument {
		
		// Summary:
		//     Returns or sets the character set of the specified object.
		//
		// Returns:
		//      character set is a String value that contains the standard character set name.
		//     default is an empty string.
		[DispId(1032)]
		string charset {
			// The getter repeats the property's DispId because COM dispatch resolves each accessor
			// by that id.
			[DispId(1032)]
			[return: MarshalAs(UnmanagedType.BStr)]
			[MethodImpl(MethodImplOptions.InternalCall)]
			get;
			// The setter marshals the value in as a BStr, matching the getter's return marshaling.
			[MethodImpl(MethodImplOptions.InternalCall)]
			[DispId(1032)]
			[param: In()]
			[param: MarshalAs(UnmanagedType.BStr)]
			set;
		}
		
		// Summary:
		//     Executes the specified command.
		//
		// Parameters:
		//
		//   cmdID:
		//     Specifies the command identifier, which is one of the predefined commands
		//     that can be passed as the cmdID parameter in the execCommand method on an
		//     HTML element. See Constants and Return Values for the possible command identifiers.
		//
		//   showUI:
		//     Flag that specifies whether to display the dialog box associated with the
		//     command.
		//
		//   value:
		//     Flag that specifies input for the command identifier. Visual Basic Scripting
		//     Edition (VBScript) will not accept a value greater than 2147483647. To specify
		//     a number larger than 2147483647, use an E-notation string, such as "-2.1e9".
		[DispId(1065)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		bool execCommand([In()] [MarshalAs(UnmanagedType.BStr)] string cmdID, [Optional] [DefaultParameterValue(false)] [In()] bool showUI, [MarshalAs(UnmanagedType.Struct)] [Optional] [In()] object value);
	}
}
