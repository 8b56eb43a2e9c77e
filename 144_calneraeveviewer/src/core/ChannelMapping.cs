/*
 * Pairs an Int32 channel index with a UInt32 channel index and a visibility flag, and can produce
 * an independent copy of itself.
 */
using System;

namespace calnera.eveviewer.core
{
    class ChannelMapping: ICloneable
    {
        public Int32 EveChannel;
        public UInt32 SisChannel;
        public Boolean Visible;


        public ChannelMapping(Int32 eveChannel, UInt32 sisChannel)
        {
            this.EveChannel = eveChannel;
            this.SisChannel = sisChannel;
            this.Visible = true;
        }

        public object Clone()
        {
            // Visible is copied explicitly because the constructor always resets it to true.
            return new ChannelMapping(this.EveChannel, this.SisChannel)
            {
                Visible = this.Visible
            };
        }
    }
}
