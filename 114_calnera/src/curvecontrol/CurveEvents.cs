/*
 * Declares the handler signature for model-changed notifications that carry ModelChangedEventArgs.
 */
using System;

namespace calnera.curvecontrol
{
    public delegate void ModelChangedEventHandler(Object sender, ModelChangedEventArgs eventArgs);


}
