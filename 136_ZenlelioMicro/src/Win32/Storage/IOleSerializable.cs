/*
 * Reads or writes an object through an OleStream and parent OleStorage.
 */
namespace Zenlelio.Micro.Win32.Storage;

public interface IOleSerializable
{
	void ReadFromOleStream(OleStream stream, OleStorage parentStorage);

	int WriteToOleStream(OleStream stream, OleStorage parentStorage);
}
