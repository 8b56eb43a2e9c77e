/*
 * Pairs a connection possibility with a flipping amount. The int constructor always marks the pair
 * Possible, while the other keeps the given possibility and sets the amount to -1.
 */
using System;
using calnera.objectstore.edit;
using calnera.objectstore.edit.intern;

namespace calnera.objectstore.edit.trace {
    class ConnectionPossibilityAndAmount {
        public ConnectionPossibility Possibility;
        public int FlippingAmount;

        public Boolean Connectable {
            get { return Possibility == ConnectionPossibility.Possible; }
        }

        public ConnectionPossibilityAndAmount (ConnectionPossibility possibility) {
            Possibility = possibility;
            // The amount is -1 for any possibility passed here, so passing Possible gives a
            // connectable pair with amount -1.
            FlippingAmount = -1;
        }

        public ConnectionPossibilityAndAmount (int flippingAmount) {
            Possibility = ConnectionPossibility.Possible;
            FlippingAmount = flippingAmount;
        }
    }
}
