/*
 * Base class for device-bound trace builders; the subclass creates the native builder and stores
 * its handle. This class adds soma-provider registration and debug export on top of that handle.
 */
using System;

namespace calnera.ipl
{
    public abstract class TraceModelBuilder : NativeObject
    {
        /// <summary>
        /// Kept as a field so that the provider and the interop callbacks built for it stay
        /// referenced by this builder after SetSomaProvider returns.
        /// </summary>
        private SomaProviderReference somaProvider;

        public TraceModelBuilder(Device device)
        {
            if (device == null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            this.Device = device;
        }

        public Device Device { get; }

        public ISomaProvider SomaProvider => this.somaProvider.Instance;

        public void SetSomaProvider(ISomaProvider provider)
        {
            // A null provider yields a reference with no interop instance, and that null is what
            // the native builder receives.
            this.somaProvider = new SomaProviderReference(provider);

            Interop.HandleResult(
                Interop.iplTraceBuilderSetSomaProvider(this.NativePtr, this.somaProvider.InteropInstance));
        }

        public void EnableDebugExport()
        {
            Interop.HandleResult(Interop.iplTraceBuilderEnableDebugExport(this.NativePtr));
        }
    }
}
