/*
 * Pairs a long Id with an int T in a plain value struct.
 */
namespace calnera.eveviewer.geometry.objects {
    internal struct ScheduledObject {
        public long Id;
        public int T;
    }
}
