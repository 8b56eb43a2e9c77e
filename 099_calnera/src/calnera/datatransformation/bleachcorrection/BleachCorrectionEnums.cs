namespace calnera.datatransformation.bleachcorrection
{
    /// <summary>
    /// What the bleach correction does with a channel, in the order of the dialog's segments
    /// (Correct, Keep, Skip). The other names are the ones older callers use for the same actions.
    /// </summary>
    public enum ChannelAction
    {
        Correct = 0,
        Keep = 1,
        Skip = 2,
        BleachCorrection = Correct,
        ApplyUntilThreshold = Correct,
        PreserveData = Correct,
        Copy = Keep
    }

    /// <summary>Where the corrected channels are written.</summary>
    public enum BleachCorrectionOutputMode
    {
        NewFile,
        NewScope,
        ExistingScope,
        NewChannel,
        Inplace,
        NewChannels = NewChannel
    }
}
