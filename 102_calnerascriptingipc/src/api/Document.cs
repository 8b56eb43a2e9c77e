/*
 * Wraps a browser document for Python scripts, exposing queries and edits on its image sets plus
 * save and dirty checks. The constructor subscribes to the document handler's close event. When
 * that event names the wrapped document, the wrapper marks itself removed and unsubscribes, after
 * which every method that calls CheckRemoved throws. Edits run through Browser.ExecuteCommand with
 * command objects, and a false result becomes an exception or a null return depending on the
 * method. Equality and hashing follow the wrapped document, and Dispose unsubscribes only if the
 * close event has not already done so.
 */
using System;
using System.Collections.Generic;
using calnera.browser;
using calnera.browser.commands;
using calnera.ImageAbstraction;
using TeltaTec.Scripting;

#nullable enable
namespace calnera.scripting.ipc.api
{
	[ScriptingType("calnera_core.Document")]
	[ScriptingDoc("This type represents a document in python. Documents are SIS-files that " +
		"contain all information about any image set present in the SIS-file. The document " +
		"also grants access to, and holds all information about, objects saved in the object " +
		"or analysis store.")]
	[ScriptingTypeWrapper(typeof(calnera.browser.Document))]
	public class Document : IScriptingTypeWrapper, IDisposable
	{
		[ScriptingDoc("Constant for no time point.")]
		public static int TIMEPOINT_NONE = -1;

		[ScriptingDoc("Constant for ImageCore compression type None.")]
		public static string COMPRESSIONTYPE_NONE = "";

		[ScriptingDoc("Constant for ImageCore compression type run length encoding.")]
		public static string COMPRESSIONTYPE_RLE = "compression/coreRLE";

		[ScriptingDoc("Constant for ImageCore compression type GZip.")]
		public static string COMPRESSIONTYPE_GZIP = "compression/gzip";

		/// <summary>
		/// The wrapped browser document; Equals, GetHashCode and Unwrap all work from this
		/// reference.
		/// </summary>
		private readonly calnera.browser.Document document;
		/// <summary>
		/// Set once the close event names the wrapped document and never cleared, so a closed
		/// wrapper stays unusable.
		/// </summary>
		private bool removed = false;

		#region Members
		[ScriptingIgnore]
		public Document(calnera.browser.Document document)
		{
			this.document = document;

			// The event keeps a reference to this wrapper until the close handler or Dispose
			// unsubscribes it.
			Browser.DocumentHandler.DocumentClose += this.DocumentHandler_DocumentClose;
		}

		[ScriptingDoc("Returns this document's default image set.\r\n" +
			"\r\n" +
			":return: The default image set")]
		public IImage5D get_default_imageset()
		{
			CheckRemoved();

			return document.ImageContainer.DefaultImage;
		}

		[ScriptingDoc("Returns this document's filename.\r\n" +
			"\r\n" +
			":return: The document's filename")]
		public string get_name()
		{
			// No CheckRemoved call, so the file name is still returned after the document has
			// closed.
			return this.document.getFileName();
		}

		[ScriptingDoc("Returns a list of all image sets of this document.\r\n" +
			"\r\n" +
			":return: A list of image sets")]
		public IImage5D[] get_imagesets()
		{
			CheckRemoved();

			// The count is read once and the array is filled by index; with zero image sets an
			// empty array is returned.
			IImageContainer container = document.ImageContainer;
			int imageCount = container.ImageCount;
			IImage5D[] imageSets = new IImage5D[imageCount];
			for (int i = 0; i < imageCount; i++)
			{
				imageSets[i] = container.GetImageAt(i);
			}
			return imageSets;
		}

		[ScriptingDoc("Returns the number of image sets in this document.\r\n" +
			"\r\n" +
			":return: The number of image sets")]
		public int get_imageset_count()
		{
			CheckRemoved();

			return this.document.ImageContainer.ImageCount;
		}

		[ScriptingDoc("Returns the image set with the given id. If there is no image set associated " +
			"to the given id, None is returned.\r\n" +
			"\r\n" +
			":param imageset_id: The id of the image set to return\r\n" +
			":return: The image set with the given id, or None if no image set could be found")]
		public IImage5D get_imageset(string imageset_id)
		{
			CheckRemoved();

			return document.ImageContainer.GetImage(imageset_id);
		}

		[ScriptingDoc("Returns the image set specified by index.\r\n" +
			"\r\n" +
			":param index: 0-based index of the image set to return\r\n" +
			":return: The image set at the specified index, or None if the index is out of range")]
		public IImage5D get_imageset_at(int index)
		{
			CheckRemoved();

			return document.ImageContainer.GetImageAt(index);
		}

		[ScriptingDoc("Creates a new imageset in this document.\r\n" +
			"\r\n" +
			":param scope_id: The image set id, which must always be unique in a document\r\n" +
			":param pixelType: Pixel type of the new image set, which must be one of the pixel type constants in calnera_core.ImageSet\r\n" +
			":param channels: Number of channels\r\n" +
			":return: Newly created image set")]
		[ScriptingDeprecated("This method is deprecated and will be removed in up-coming versions. Use create_imageset instead!")]
		public IImage5D add_imageset(string scope_id, int pixelType = 0, int channels = 3)
		{
			// Forwards with identical defaults (pixel type 0, 3 channels), so behaviour matches
			// create_imageset exactly.
			return create_imageset(scope_id, pixelType, channels);
		}

		[ScriptingDoc("Creates a new imageset with a predefined id in this document. " +
			"An error is raised if there is already an imageset in the document with the specified id.\r\n" +
			"\r\n" +
			":param scope_id: The image set id, which must always be unique in a document\r\n" +
			":param pixelType: Pixel type of the new image set, which must be one of the pixel type constants in calnera_core.ImageSet\r\n" +
			":param channels: Number of channels\r\n" +
			":return: Newly created image set")]
		public IImage5D create_imageset(string scope_id, int pixelType = 0, int channels = 3)
		{
			CheckRemoved();

			// Duplicate ids are rejected before any command runs: asking for "A" when "A" exists
			// throws an ArgumentException naming the existing set.
			var existingImageset = document.ImageContainer.GetImage(scope_id);
			if (existingImageset != null)
				throw new ArgumentException($"An imageset with id='{scope_id}' already exists (name='{existingImageset.Name}').");

			// The command is handed this reference object, and the new image set is read from its
			// Scope after execution.
			var scopePtrRef = new ScopeBasePtrReference();
			bool success = Browser.ExecuteCommand(
				new AddScopeCommand(document, scopePtrRef, scope_id, (PixelType)pixelType, channels));

			// A failed command yields null, which is None in Python, rather than an exception,
			// unlike delete_imageset and save.
			if (!success)
				return null;

			return scopePtrRef.Scope;
		}

		[ScriptingDoc("Deletes an image set from this document. After calling this method, the " +
			"given image set becomes invalid.\r\n" +
			"\r\n" +
			":param imageset: The image set to delete\r\n" +
			":return: Whether an image set was actually deleted")]
		public bool delete_imageset(IImage5D imageset)
		{
			CheckRemoved();

			// A null image set is treated as nothing deleted and returns false instead of
			// throwing.
			if (imageset == null)
				return false;

			// A failed delete command throws, so false is returned only for null input.
			if (!Browser.ExecuteCommand(Browser.CommandFactory.getDeleteScopeCommand(document, imageset)))
				throw new Exception("Imageset could not be deleted.");

			return true;
		}

		[ScriptingDoc("Determines whether this document contains unsaved changes.\r\n" +
			"\r\n" +
			":return: True if dirty, False otherwise")]
		public bool is_dirty()
		{
			// No removed check; the flag is read straight from the wrapped document.
			return this.document.NeedsSaving;
		}

		[ScriptingDoc("Saves this document.")]
		public void save()
		{
			CheckRemoved();

			if (!Browser.ExecuteCommand(Browser.CommandFactory.getSaveFileCommand(document)))
				throw new Exception("Document could not be saved.");
		}

		[ScriptingDoc("Sets the given image set as the document's default image set.\r\n" +
			"\r\n" +
			":param imageset: The image set to set as default")]
		public void set_default_imageset(ImageSet imageset)
		{
			CheckRemoved();

			// The ImageSet wrapper is resolved by its id to this document's own image, and that
			// lookup result is what the command receives.
			if (!Browser.ExecuteCommand(new SetDefaultScopeCommand(document, document.ImageContainer.GetImage(imageset.get_id()))))
				throw new Exception("Default imageset could not be changed.");
		}

		[ScriptingDoc("Indicates whether the document is compressed with gzip or not.\r\n" +
			"\r\n" +
			":return: True if the document is gzip compressed, False otherwise.")]
		public bool is_compressed()
		{
			// Compares the image stack's codec with the gzip constant; like get_name and is_dirty
			// it makes no removed check.
			return document.TryGetImageStack().CompressionCodec == ImageStackPtr.CompressionGzip;
		}

		#endregion // Members

		#region Overrides

		[ScriptingIgnore]
		public override bool Equals(object obj)
		{
			var otherDocument = obj as Document;
			// Two wrappers are equal when their wrapped documents compare equal with ==, so
			// separate wrappers of one document match each other.
			return otherDocument != null && otherDocument.document == document;
		}

		[ScriptingIgnore]
		public override int GetHashCode()
		{
			unchecked
			{
				// A fixed seed and multiplier are combined with the wrapped document's hash;
				// unchecked lets the multiplication wrap on overflow instead of throwing.
				int hashCode = -231022021;
				hashCode = hashCode * -1521134295 + EqualityComparer<calnera.browser.Document>.Default.GetHashCode(document);
				return hashCode;
			}
		}
		#endregion // Overrides

		#region IDisposable

		/// <summary>
		/// The accessors do nothing, so handlers added here are discarded and never raised.
		/// </summary>
		public event Action<IScriptingTypeWrapper> InvalidateWrapper { add { } remove { } }

		void IDisposable.Dispose()
		{
			// Skips the unsubscribe when the close handler has already done it.
			if (!removed)
				UnsubscribeFromEvents();
		}
		#endregion // IDisposable

		#region IScriptingTypeWrapper
		[ScriptingIgnore]
		object IScriptingTypeWrapper.Unwrap()
		{
			// Hands the scripting layer the underlying browser document rather than this wrapper.
			return document;
		}
		#endregion // IScriptingTypeWrapper

		#region private

		private void CheckRemoved()
		{
			if (removed)
				throw new InvalidOperationException("The document " + document.getFilePath() + " has already been closed.");
		}

		private void DocumentHandler_DocumentClose(object sender, DocumentEventArgs e)
		{
			// Close events for other documents are ignored.
			if (document == e.Document)
			{
				removed = true;
				// Unsubscribing here releases the event's hold on the wrapper and makes Dispose
				// skip its own unsubscribe.
				UnsubscribeFromEvents();
			}
		}

		private void UnsubscribeFromEvents()
		{
			Browser.DocumentHandler.DocumentClose -= DocumentHandler_DocumentClose;
		}
		#endregion // private
	}
}
