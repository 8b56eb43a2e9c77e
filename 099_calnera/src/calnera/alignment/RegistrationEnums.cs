namespace calnera.alignment
{
    /// <summary>How the moving image set is registered onto the base image set.</summary>
    public enum RegistrationType
    {
        /// <summary>From pairs of landmark annotations.</summary>
        Landmark,
        /// <summary>From the rotation, scale and translation entered by hand.</summary>
        Manual,
        /// <summary>A manual transformation restored from saved settings.</summary>
        SavedManual,
        /// <summary>A transformation set from outside (pasted or given by a caller).</summary>
        Custom
    }

    /// <summary>
    /// What fusion does with the channels; the values are the indexes of the dialog's radio
    /// buttons ("Blend Same Channels", "Create Separate Channels").
    /// </summary>
    public enum ChannelHandling
    {
        /// <summary>Channel i of both image sets is blended into channel i (needs equal channel counts).</summary>
        Separate,
        /// <summary>The moving image set's channels are added as channels of their own.</summary>
        SeparateTransformation
    }
}
