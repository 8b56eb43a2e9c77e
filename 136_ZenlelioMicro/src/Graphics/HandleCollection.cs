/*
 * A plain Collection of Handle items, marked Advanced for editor browsing.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Zenlelio.Micro.Graphics;

[EditorBrowsable(EditorBrowsableState.Advanced)]
public class HandleCollection : Collection<Handle>
{
}
