namespace Zenlelio.Micro.Graphics
{
    /// <summary>A handle of a graphic element: a point the user drags to edit the element.</summary>
    public class Handle
    {
    }
}
