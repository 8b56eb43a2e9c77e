namespace Zenlelio.Micro.Imaging
{
    public partial class ImageAccessor
    {
        /// <summary>The bounds of the accessor as text, to tell in messages which plane or tile is meant.</summary>
        public string GetIndexInfo()
        {
            return Bounds?.ToString() ?? string.Empty;
        }
    }
}
