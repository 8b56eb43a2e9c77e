/*
 * Packs boolean render flags into the bits of one uint, the enum value being the bit position;
 * value 3 maps to mask 8.
 */
namespace Zenlelio.Micro.Imaging;

public class ImageDataChangedDxRenderSpecificArgs
{
    private uint flags;

    public void SetFlag(DataChangedDxRenderSpecificArgsFlags flag, bool set)
    {
        if (set)
        {
            flags |= 1u << (int)flag;
        }
        else
        {
            flags &= ~(1u << (int)flag);
        }
    }

    public bool GetFlag(DataChangedDxRenderSpecificArgsFlags flag)
    {
        return ((flags >> (int)flag) & 1) != 0;
    }
}
