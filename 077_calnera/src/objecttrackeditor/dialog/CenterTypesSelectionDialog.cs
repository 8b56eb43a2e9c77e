namespace calnera.objecttrackeditor.dialog
{
    /// <summary>
    /// Asks for the center type (and intensity channel) the selected tracks' centers are
    /// calculated with: the unify dialog's choice under its own texts; read CenterType and
    /// CenterChannel after an OK result.
    /// </summary>
    internal class CenterTypesSelectionDialog : WarnMultipleCenterTypesDialog
    {
        public CenterTypesSelectionDialog(int channelCount) : base(channelCount)
        {
            Text = "Change Track Center Type";
            InfoHeader = "Change center type";
            InfoMessage = "The spot positions of the selected tracks are recalculated with the chosen center type.";
            FinishButtonText = "OK";
        }
    }
}
