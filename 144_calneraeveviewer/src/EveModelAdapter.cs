/*
 * Controls the rendered model's orientation through RenderService. Rotations given as an axis
 * index and degrees are converted to radians and passed on, and Reset restores an identity
 * transform centred at the origin.
 */
using calnera.eveviewer.Services;
using calnera.eveviewer.viewer;
using SharpDX;
using System;

namespace calnera.eveviewer
{
    class EveModelAdapter : ModelBase
    {
        public EveModelAdapter(IServiceProvider serviceProvider) : base(serviceProvider)
        {
            // Construction already applies the reset, so a new adapter leaves the render model
            // untransformed whenever the service is available.
            Reset();
        }

        public float ModelScaling
        {
            get => -1f; // In EVE, this value is deprecated.
            set { }
        }
        public void RotateModel(int axis, float degrees)
        {
            // Axis 0, 1 and 2 mean X, Y and Z, and any other value does nothing. For example, 90
            // degrees becomes 90·π/180 ≈ 1.571 radians.
            switch (axis)
            {
                case 0:
                    RotateModel(Vector3.UnitX, degrees * MathUtil.Pi / 180.0f);
                    break;
                case 1:
                    RotateModel(Vector3.UnitY, degrees * MathUtil.Pi / 180.0f);
                    break;
                case 2:
                    RotateModel(Vector3.UnitZ, degrees * MathUtil.Pi / 180.0f);
                    break;
            }
        }
        public void RotateModel(Vector3 axis, float angle)
        {
            RenderService service = GetService<RenderService>();
            // Without a RenderService the call is dropped silently; Reset behaves the same way.
            if (service == null)
            {
                return;
            }

            service.RotateModel(axis, angle);
        }

        public override void Reset()
        {
            RenderService service = GetService<RenderService>();
            if (service == null)
            {
                return;
            }

            service.SetModelTransform(Matrix.Identity);
            service.SetModelCenter(new Vector3(0f, 0f, 0f));
        }
    }
}
