namespace calnera.browser.runtime
{
    public partial interface IProduct
    {
        /// <summary>The web address of the product, shown in the about and splash screens.</summary>
        string ProductUrl { get; }
    }
}
