/*
 * Translates protobuf request messages from the remote API into the browser's interop types for
 * vectors, matrices, camera, channel, clipping, iso-surface, lighting, scene and opacity settings.
 * Most methods copy fields one to one. The less obvious parts are default colors for missing
 * messages, enum mappings with fallback cases, and scaling of normalized ranges and gradient
 * positions. ToColorCommand turns converted ChannelProperties into a ColorCommand for a specific
 * image. ChannelProperties relies on ColorGradient and GradationCurvePoints, and CameraProperties
 * relies on Vector3 and Matrix.
 */
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;
using calnera.vision.remote.v1;
using calnera.browser.interop;
using calnera.browser.ui.propertyedit;
using System;
using System.Drawing;
using calnera.ImageAbstraction;
using calnera.browser.documents.image;
using calnera.browser.ui;
using calnera.browser.commands;
using System.Collections.Generic;
using System.Linq;
using calnera.browser.ui.docking;
using interop = calnera.browser.interop;

namespace calnera.vision.remote.v1;

internal static class Converter
{
    public static interop.Vector3 Vector3(Vector3 vec3)
    {
        return new() { X = vec3.X, Y = vec3.Y, Z = vec3.Z };
    }
    public static interop.Vector4 Vector3(Vector4 vec4)
    {
        return new() { X = vec4.X, Y = vec4.Y, Z = vec4.Z, W = vec4.W };
    }
    /// <summary>
    /// Copies elements in the same order, M11 through M44, so no transpose happens here.
    /// </summary>
    public static interop.Matrix Matrix(Matrix4x4 m)
    {
        return new interop.Matrix(
                m.M11, m.M12, m.M13, m.M14,
                m.M21, m.M22, m.M23, m.M24,
                m.M31, m.M32, m.M33, m.M34,
                m.M41, m.M42, m.M43, m.M44);
    }
    /// <summary>
    /// PerspectiveDistortion is passed through as FOV without any unit conversion.
    /// </summary>
    public static calnera.browser.interop.CameraProperties CameraProperties(SetCameraRequest props)
    {
        return new()
        {
            Front = Vector3(props.Front),
            LookAt = Vector3(props.LookAt),
            ModelCenter = Vector3(props.ModelCenter),
            ModelTransform = Matrix(props.ModelTransform),
            Position = Vector3(props.Position),
            FOV = props.PerspectiveDistortion,
            Right = Vector3(props.Right),
            Up = Vector3(props.Up)
        };
    }

    public static interop.ChannelProperties ChannelProperties(ChannelDescription props)
    {
        // When no single color is set, the color defaults to white (1, 1, 1). The channel color
        // mode is SingleColor only for the single-color oneof case, so an unset oneof means
        // UseGradient. Likewise, the color mode is Linear only for the linear gamma case and
        // Gradation otherwise.
        return new()
        {
            IsVisible = props.IsVisible,
            Name = props.Name,
            Color = new interop.Color3(props.ChannelColorSingle?.R ?? 1.0f, props.ChannelColorSingle?.G ?? 1.0f, props.ChannelColorSingle?.B ?? 1.0f),
            ChannelColorMode = props.ChannelColorCase == ChannelDescription.ChannelColorOneofCase.ChannelColorSingle ? interop.ChannelColorMode.SingleColor : interop.ChannelColorMode.UseGradient,
            ColorGradient = ColorGradient(props.ChannelColorGradient),
            ColorMode = props.GammaCase == ChannelDescription.GammaOneofCase.GammaLinear ? interop.ColorMode.Linear : interop.ColorMode.Gradation,
            Gamma = props.GammaValue,
            GammaGradation = GradationCurvePoints(props.GammaGradation),
            RangeMax = props.RangeMax,
            RangeMin = props.RangeMin
        };
    }

    /// <summary>
    /// Returns null for a missing gradient. Positions arrive on a 0 to 255 scale and are divided by
    /// 255, so position 51 becomes 0.2; colors go through Color.
    /// </summary>
    public static calnera.ImageAbstraction.ColorGradient ColorGradient(ColorGradient gradient)
    {
        if (gradient is null)
            return null;
        return new calnera.ImageAbstraction.ColorGradient
        {
            ControlPoints = gradient.Colors.Select(point => new GradientPoint(Color(point.Color), point.Position / 255.0f)).ToArray()
        };
    }

    /// <summary>
    /// Components are expected in 0 to 1 and the cast truncates, so 0.5 gives 127, not 128. Alpha
    /// is fully opaque. Values outside 0 to 1 give components outside 0 to 255, which FromArgb
    /// rejects.
    /// </summary>
    public static System.Drawing.Color Color(v1.Color3 color)
    {
        return System.Drawing.Color.FromArgb((int)(color.R * 255), (int)(color.G * 255), (int)(color.B * 255));
    }

    public static interop.Color3 Color3(v1.Color3 color)
    {
        return new(color.R, color.G, color.B);
    }

    /// <summary>
    /// Returns null for a missing message. An empty point list becomes the identity curve from
    /// (0,0) to (1,1), and those two points are added to the request's own list, so the message
    /// itself changes.
    /// </summary>
    public static PointF[] GradationCurvePoints(GammaGradation gammaGradation)
    {
        if (gammaGradation is null)
            return null;
        if (!gammaGradation.Points.Any())
        {
            gammaGradation.Points.Add(new Vector2 { X = 0, Y = 0 });
            gammaGradation.Points.Add(new Vector2 { X = 1, Y = 1 });
        }
        return gammaGradation.Points.Select(p => new PointF { X = p.X, Y = p.Y }).ToArray();
    }

    public static interop.ClippingProperties ClippingProperties(ClippingDescription props)
    {
        // X and Z map directly; every other dimension, including Y and unrecognized values,
        // becomes the Y plane.
        interop.ClippingPlane dimension;
        if(props.Dimension == OrthogonalDimension.X)
        {
            dimension = interop.ClippingPlane.XPlane;
        }
        else if(props.Dimension == OrthogonalDimension.Z)
        {
            dimension = interop.ClippingPlane.ZPlane;
        }
        else
        {
            dimension = interop.ClippingPlane.YPlane;
        }
        return new interop.ClippingProperties
        {
            Angle1 = props.Angle1,
            Angle2 = props.Angle2,
            ApplyClippingToVolumeRendering = props.ApplyClippingToVolumeRendering,
            ClipCounterNormal = props.ClipCounterNormal,
            ClipNormal = props.ClipNormal,
            Color = new interop.Color3(props.Color.R, props.Color.G, props.Color.B),
            Enabled = props.IsEnabled,
            OutlineVisible = props.IsOutlineVisible,
            Position = new interop.Vector3(props.Position.X, props.Position.Y, props.Position.Z),
            RenderMode = SliceRenderMode(props.RenderMode),
            ClippingPlane = dimension
        };
    }

    public static interop.RenderMode RenderMode(v1.RenderMode renderMode)
    {
        switch (renderMode)
        {
            // Values without a case take the default label, which shares MinProjection's branch.
            default:
            case v1.RenderMode.MinProjection:
                return interop.RenderMode.MinProjection;
            case v1.RenderMode.Interpolated:
                return interop.RenderMode.Interpolated;
            case v1.RenderMode.Nearest:
                return interop.RenderMode.Nearest;
            case v1.RenderMode.MaxProjection:
                return interop.RenderMode.MaxProjection;
            case v1.RenderMode.Mip:
                return interop.RenderMode.MIP;
        }
    }

    public static interop.SliceRenderMode SliceRenderMode(v1.SliceRenderMode renderMode)
    {
        switch (renderMode)
        {
            // Values without a case are treated as Interpolated.
            default:
            case v1.SliceRenderMode.Interpolated:
                return interop.SliceRenderMode.Interpolated;
            case v1.SliceRenderMode.MaxProjection:
                return interop.SliceRenderMode.MaxProjection;
            case v1.SliceRenderMode.Mip:
                return interop.SliceRenderMode.MIP;
            case v1.SliceRenderMode.MinProjection:
                return interop.SliceRenderMode.MinProjection;
            case v1.SliceRenderMode.Nearest:
                return interop.SliceRenderMode.Nearest;
        }
    }

    /// <summary>
    /// Timepoint becomes Time, and the order of the request's surfaces is kept.
    /// </summary>
    public static System.Collections.Generic.List<interop.IsoSurfaceProperties> IsoSurfaces(SetIsoSurfacesRequest properties)
    {
        return properties.IsoSurfaces.Select(surf => new interop.IsoSurfaceProperties
        {
            Channel = surf.Channel,
            Threshold = surf.Threshold,
            Time = surf.Timepoint,
            IsVisible = surf.IsVisible,
            Color = new interop.Color3(surf.Color.R, surf.Color.G, surf.Color.B)
        }).ToList();
    }

    public static interop.LightingProperties LightingProperties(SetLightingRequest props)
    {
        // A numeric cast maps each protobuf light mode to the interop value with the same number,
        // not by name.
        interop.LightMode mode = (interop.LightMode)props.Mode;
        return new interop.LightingProperties
        {
            Azimuth = props.Azimuth,
            Elongation = props.Elongation,
            Intensity = props.Intensity,
            Mode = mode,
            IsTonemappingEnabled = props.IsToneMappingEnabled
        };
    }

    public static interop.SceneProperties SceneProperties(SetScenePropertiesRequest props)
    {
        return new interop.SceneProperties
        {
            BoxGridVisible = props.IsBoxGridVisible,
            BoxScaleVisible = props.IsScaleVisible,
            BoxTextVisible = props.IsScaleTextVisible,
            BoxVisible = props.IsBoxVisible,
            OrientationCrossOnBox = props.IsOrientationCrossOnBox,
            OrientationCrossVisible = props.IsOrientationCrossVisible
        };
    }

    /// <summary>
    /// Builds a color command for one channel of an image. RangeMin and RangeMax are normalized to
    /// 0 to 1 and are scaled to the pixel type's maximum and rounded. Other pixel types leave the
    /// command's own range values.
    /// </summary>
    public static ColorCommand ToColorCommand(calnera.browser.Document document, IImage5D image, int channelNr, interop.ChannelProperties channel)
    {
        var command = new ColorCommand(document, image, channelNr);
        command.UseGradationCurve = channel.ColorMode == interop.ColorMode.Gradation;
        // A gamma of zero is treated as not given and keeps the command's own gamma.
        if (channel.Gamma != 0)
        {
            command.Gamma = (float)channel.Gamma;
        }
        if (image.PixelType == ImageAbstraction.PixelType.UInt8)
        {
            command.RangeMax = Math.Round(channel.RangeMax * 255.0);
            command.RangeMin = Math.Round(channel.RangeMin * 255.0);
        }
        else if (image.PixelType == ImageAbstraction.PixelType.UInt16)
        {
            // For example, 0.5 gives 32767.5, which Math.Round rounds to the even 32768.
            command.RangeMax = Math.Round(channel.RangeMax * 65535.0);
            command.RangeMin = Math.Round(channel.RangeMin * 65535.0);
        }
        else if (image.PixelType == ImageAbstraction.PixelType.UInt32)
        {
            command.RangeMax = Math.Round(channel.RangeMax * 4294967295.0);
            command.RangeMin = Math.Round(channel.RangeMin * 4294967295.0);
        }
        else if (image.PixelType == ImageAbstraction.PixelType.Float32)
        {
            command.RangeMax = Math.Round(channel.RangeMax * float.MaxValue);
            command.RangeMin = Math.Round(channel.RangeMin * float.MaxValue);
        }
        // In single-color mode the channel color becomes a two-point gradient from black at 0 to
        // the color at 1. Here the components are rounded, so 0.5 gives 128, whereas Color
        // truncates to 127.
        if (channel.ChannelColorMode == calnera.browser.interop.ChannelColorMode.UseGradient)
        {
            command.Gradient = channel.ColorGradient;
        }
        else
        {
            command.Gradient = new calnera.ImageAbstraction.ColorGradient
            {
                ControlPoints = new GradientPoint[]
                {
                    new GradientPoint(System.Drawing.Color.Black, 0.0f),
                    new GradientPoint( System.Drawing.Color.FromArgb((int)Math.Round(channel.Color.R * 255), (int)Math.Round(channel.Color.G * 255), (int)Math.Round(channel.Color.B * 255)), 1.0f),
                }
            };
        }
        // Gradation points are set only in gradation mode, the same condition that set
        // UseGradationCurve above.
        if (channel.ColorMode == interop.ColorMode.Gradation)
        {
            command.GradationCurvePoints =  channel.GammaGradation;
        }
        return command;
    }
    /// <summary>
    /// Each curve point is copied as an interop Vector2 in the given order.
    /// </summary>
    public static interop.OpacityGradation Opacity(OpacityCurveDescription opacity)
    {
        return new interop.OpacityGradation(
            opacity.Points.Select(p => new interop.Vector2(p.X, p.Y)).ToArray()
            );
    }
}
