namespace calnera.browser.runtime
{
    public partial interface IProduct
    {
        /// <summary>The mail address users write to for support.</summary>
        string SupportMail { get; }
    }
}
