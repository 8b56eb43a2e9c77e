using System;
using System.ComponentModel;
using System.Drawing;
using calnera.objectstore;

namespace calnera.browser
{
    /// <summary>
    /// An application (e.g. a trainer) that lets the draw tool paint objects of its own classes:
    /// the tool then draws into the active class instead of the shared object settings.
    /// </summary>
    public interface IDrawObjectsApp : INotifyPropertyChanged
    {
        string Name { get; }

        Image Icon { get; }

        IDrawObjectsClass ActiveClass { get; set; }

        IDrawObjectsClass[] Classes { get; }
    }

    /// <summary>A class of objects an <see cref="IDrawObjectsApp"/> offers for drawing.</summary>
    public interface IDrawObjectsClass
    {
        string Name { get; }

        /// <summary>The style rule the drawn objects of the class get.</summary>
        StyleRule Style { get; }

        bool IsBackground { get; }

        /// <summary>The tags the drawn objects of the class carry (and are found by).</summary>
        string[] Tags { get; }
    }

    /// <summary>Plain <see cref="IDrawObjectsClass"/> an app fills in.</summary>
    public class DrawObjectsClass : IDrawObjectsClass
    {
        public string Name { get; set; }

        public StyleRule Style { get; set; }

        public bool IsBackground { get; set; }

        public string[] Tags { get; set; }

        public override string ToString() => Name;
    }

    /// <summary>Application service announcing the app the draw tool works for.</summary>
    public interface IDrawObjectsAppService
    {
        event EventHandler<DrawObjectsAppChangedEventArgs> ActiveAppChanged;
    }

    public class DrawObjectsAppChangedEventArgs : EventArgs
    {
        public DrawObjectsAppChangedEventArgs(IDrawObjectsApp drawObjectsApp)
        {
            DrawObjectsApp = drawObjectsApp;
        }

        public IDrawObjectsApp DrawObjectsApp { get; }
    }
}
