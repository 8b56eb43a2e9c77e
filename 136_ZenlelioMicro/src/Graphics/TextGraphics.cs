namespace Zenlelio.Micro.Graphics;

using System.ComponentModel;
using System.Windows;
using Zenlelio.Micro.Reflection;

/// <summary>
/// A text overlay that draws a text.
/// </summary>
[GraphicElement("TextGraphics", "Overlay")]
public class TextGraphics : TextBoxGraphics
{
    /// <summary>
    /// The name of the category.
    /// </summary>
    [LocalizationKeyConstant(GroupKey = "GraphicElement")]
    private const string TheCategory = "TextGraphics";

    /// <summary>
    /// Initializes a new instance of the TextGraphics class.
    /// </summary>
    public TextGraphics()
        : this(TheCategory)
    {
    }
    /// <summary>
    /// Protected constructor that takes access to initialize
    /// derived graphic elements.
    /// </summary>
    /// <param name="category">Category to use</param>
    protected TextGraphics(string category)
        : base(category)
    {
    }
}
