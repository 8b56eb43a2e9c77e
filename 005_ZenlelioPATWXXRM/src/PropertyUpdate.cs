/*
 * Holds one parameter row read from the database: name, raw value and timestamp.
 */
using System;

namespace Zenlelio.PA.TWX.XRM
{
    class PropertyUpdate
    {
        public string Name;
        public Object Value;
        public DateTime Time;
    }
}
