using System.Collections.ObjectModel;

namespace Zenlelio.Micro.Imaging.AccessModel;

/// <summary>
/// Provides a collection of textures.
/// </summary>
public class TopographyTextureCollection : Collection<TopographyTexture>
{
    /// <summary>
    /// Finds the texture with the specified id.
    /// </summary>
    /// <param name="id">The id.</param>
    /// <returns>Returns a reference to a texture. If no texture matches the id then <i>null</i> is returned.</returns>
    public TopographyTexture FindId(string id)
    {
        // Returns the first match by Id with ==, or null.
        foreach (var texture in this)
        {
            if (texture.Metadata.Id == id)
            {
                return texture;
            }
        }

        return null;
    }
}
