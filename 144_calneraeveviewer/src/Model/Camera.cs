/*
 * Keeps the viewer camera's position, orientation vectors, field of view, Z scale and model
 * transform as bindable properties and mirrors them to the renderer. Each setter stores the value,
 * raises a property-changed notification and, when a RenderService is available, pushes that one
 * value to it. SyncFromRenderer copies the renderer's current state into the properties, and Reset
 * loads the home view. Both go through the setters, so every assignment is also sent back to the
 * renderer.
 */
using calnera.eveviewer.Services;
using calnera.eveviewer.viewer;
using SharpDX;
using System;

namespace calnera.eveviewer.model;
/// <summary>
/// Stores camera settings.
/// <para>This class is abstraction from concrete backend camera.</para>
/// </summary>
public class Camera : ModelBase
{
    private Vector3 position = new Vector3();
    private Vector3 lookat = new Vector3();
    private Vector3 up = new Vector3();
    private Vector3 right = new Vector3();
    private Vector3 front = new Vector3();
    private Matrix modelTransform = new Matrix();
    private Vector3 modelCenter = new Vector3();
    private float fov;
    private float zScale;

    /// <summary>
    /// The public constructor always applies the home view, which also pushes it to the renderer if
    /// one is registered.
    /// </summary>
    public Camera(IServiceProvider serviceProvider) : base(serviceProvider) =>
        Reset();

    /// <summary>
    /// Passing true for skipReset leaves every field at its default (zero vectors and matrix, FOV
    /// and Z scale 0) until the caller sets them.
    /// </summary>
    internal Camera(IServiceProvider serviceProvider, bool skipReset) : base(serviceProvider)
    {
        if (!skipReset)
            Reset();
    }

    public Vector3 Position
    {
        get => position;
        set
        {
            position = value;
            NotifyPropertyChanged();
            // A missing RenderService is not an error: the value is kept and the renderer is
            // simply not updated.
            GetService<RenderService>()?.SetCamera(position: position);
        }
    }

    public Vector3 LookAt
    {
        get => lookat;
        set
        {
            lookat = value;
            NotifyPropertyChanged();
            GetService<RenderService>()?.SetCamera(lookat: lookat);
        }
    }

    public Vector3 Up
    {
        get => up;
        set
        {
            up = value;
            NotifyPropertyChanged();
            GetService<RenderService>()?.SetCameraUp(up);
        }
    }

    public Vector3 Right
    {
        get => right;
        set
        {
            right = value;
            NotifyPropertyChanged();
            GetService<RenderService>()?.SetCameraRight(right);
        }
    }

    public Vector3 Front
    {
        get => front;
        set
        {
            front = value;
            NotifyPropertyChanged();
            GetService<RenderService>()?.SetCameraFront(front);
        }
    }

    public Matrix ModelTransform
    {
        get => modelTransform;
        set
        {
            modelTransform = value;
            NotifyPropertyChanged();
            GetService<RenderService>()?.SetModelTransform(modelTransform);
        }
    }

    public Vector3 ModelCenter
    {
        get => modelCenter;
        set
        {
            modelCenter = value;
            NotifyPropertyChanged();
            GetService<RenderService>()?.SetModelCenter(modelCenter);
        }
    }

    public float FOV
    {
        get => fov;
        set
        {
            fov = value;
            NotifyPropertyChanged();
            GetService<RenderService>()?.SetFov(fov);
        }
    }

    public float ScaleZ
    {
        get => zScale;
        set
        {
            zScale = value;
            NotifyPropertyChanged();
            GetService<RenderService>()?.SetZScale(zScale);
        }
    }

    public void SyncFromRenderer()
    {
        // Without a renderer there is nothing to read, so the properties keep their current
        // values.
        if (GetService<RenderService>() is not { } renderService)
            return;

        var camera = renderService.GetCameraState();

        Position = AsVector3(camera.Position);
        Up = AsVector3(camera.Up);
        Right = AsVector3(camera.Right);
        Front = AsVector3(camera.Front);
        // The look-at point is one Front step ahead of Position, e.g. Position (0,0,10) with Front
        // (0,0,-1) gives (0,0,9).
        LookAt = AsVector3(camera.Position + camera.Front);
        FOV = renderService.GetFov();
        ModelTransform = AsMatrix(camera.ModelRotation);
        ModelCenter = AsVector3(camera.ModelCenter);
    }

    public override void Reset()
    {
        var cam = CameraStates.HomeView;

        Position = AsVector3(cam.Position);
        Up = AsVector3(cam.Up);
        Right = AsVector3(cam.Right);
        Front = AsVector3(cam.Front);
        LookAt = AsVector3(cam.Position + cam.Front);
        // The home view fixes the field of view at 35; ScaleZ is not touched by Reset.
        FOV = 35f;
        ModelTransform = AsMatrix(cam.ModelRotation);
        ModelCenter = AsVector3(cam.ModelCenter);
    }

    /// <summary>
    /// Copies all sixteen elements in row order into a new matrix.
    /// </summary>
    private static Matrix AsMatrix(SharpDX.Matrix m) => new Matrix(
        m.M11, m.M12, m.M13, m.M14,
        m.M21, m.M22, m.M23, m.M24,
        m.M31, m.M32, m.M33, m.M34,
        m.M41, m.M42, m.M43, m.M44
        );

    private static Vector3 AsVector3(SharpDX.Vector3 v) => new Vector3(v.X, v.Y, v.Z);
}
