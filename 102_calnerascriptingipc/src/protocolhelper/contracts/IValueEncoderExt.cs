using System;

namespace calnera.scripting.ipc.protocolhelper.contracts
{
	/// <summary>
	/// This is the extensions for the IValueEncoder interface.
	/// For a description how to implement IValueEncoder see <see cref="IValueEncoder"/>
	/// </summary>
	public static class IValueEncoderExt
	{
		/// <summary>
		/// Decodes values in a segment of a byte array.
		/// </summary>
		/// <typeparam name="T">The static type of value to "create"</typeparam>
		/// <param name="encoder">The IValueEncoder that handles the decoding</param>
		/// <param name="data">The byte array containing the data</param>
		/// <param name="parameterTypeHints">
		///		An optional array of parameter types. E.g. the types of a function parameter list.
		///		Use this, as a compromise, when a value has not a single right interpretation,
		///		but how to assign data between fields is additionally known from a target function
		///		parameter list.
		///		So by hinting the types, you say that you know that the data of a value can be
		///		read in different ways and you can give hints in which order to attempt.
		///		This is required e.g. for structs where the byte count to set depends on a value.
		/// </param>
		/// <returns>The created value.</returns>
		public static T Decode<T>(this IValueEncoder encoder, byte[] data, Type[] parameterTypeHints = null)
		{
			// Wraps the whole array in a segment, so all of data is decoded; a null array throws
			// here.
			return encoder.Decode<T>(new ArraySegment<byte>(data), parameterTypeHints);
		}
	}
}
