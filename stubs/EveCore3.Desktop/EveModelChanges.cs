// Change kinds of the EVE render engine stand-in's model (see EveCoreControl.cs). The engine
// reports more kinds than a 64-bit flag enum holds, so they are kept as a 128-bit set.
using System;
using System.Collections.Generic;

namespace calnera.eve.model
{
    [Serializable]
    public struct EveModelChanges : IEquatable<EveModelChanges>
    {
        private readonly ulong _low, _high;

        private EveModelChanges(ulong low, ulong high) { _low = low; _high = high; }

        private static EveModelChanges Bit(int i) => i < 64 ? new EveModelChanges(1UL << i, 0) : new EveModelChanges(0, 1UL << (i - 64));

        public static readonly EveModelChanges None = default;
        public static readonly EveModelChanges Unspecified = Bit(0);
        public static readonly EveModelChanges Surpressed = Bit(1);
        public static readonly EveModelChanges Camera = Bit(2);
        public static readonly EveModelChanges CameraChanged = Bit(3);
        public static readonly EveModelChanges CameraClippingData = Bit(4);
        public static readonly EveModelChanges CameraPositionChange = Bit(5);
        public static readonly EveModelChanges CameraTransform = Bit(6);
        public static readonly EveModelChanges ChannelModelAdd = Bit(7);
        public static readonly EveModelChanges ChannelSettings = Bit(8);
        public static readonly EveModelChanges ChannelsProperties = Bit(9);
        public static readonly EveModelChanges ClippingPlanes = Bit(10);
        public static readonly EveModelChanges ClippingRegion = Bit(11);
        public static readonly EveModelChanges Color = Bit(12);
        public static readonly EveModelChanges Data = Bit(13);
        public static readonly EveModelChanges DataChanged = Bit(14);
        public static readonly EveModelChanges EVE_MODEL_CHANNEL_PROPERTIES_CHANGED = Bit(15);
        public static readonly EveModelChanges EVE_MODEL_CHANNEL_VISIBILITY_CHANGED = Bit(16);
        public static readonly EveModelChanges EVE_MODEL_CLIPPING_CHANGED = Bit(17);
        public static readonly EveModelChanges EVE_MODEL_FEEDBACK_CHANGED = Bit(18);
        public static readonly EveModelChanges EVE_MODEL_ISOSURFACE_CHANGED = Bit(19);
        public static readonly EveModelChanges EVE_MODEL_LIGHT_CHANGED = Bit(20);
        public static readonly EveModelChanges EVE_MODEL_RENDER_MODE_CHANGED = Bit(21);
        public static readonly EveModelChanges EVE_MODEL_RENDER_PROPERTIES_CHANGED = Bit(22);
        public static readonly EveModelChanges EVE_MODEL_RENDER_SETTINGS_CHANGED = Bit(23);
        public static readonly EveModelChanges EVE_MODEL_UI_CHANGED = Bit(24);
        public static readonly EveModelChanges Geometries = Bit(25);
        public static readonly EveModelChanges GeometryChanged = Bit(26);
        public static readonly EveModelChanges GeometryContents = Bit(27);
        public static readonly EveModelChanges GeometryDefinitionChanged = Bit(28);
        public static readonly EveModelChanges GlobalChannelSettings = Bit(29);
        public static readonly EveModelChanges InternalRenderMode = Bit(30);
        public static readonly EveModelChanges LayoutStyle = Bit(59);
        public static readonly EveModelChanges Licence = Bit(32);
        public static readonly EveModelChanges LightProperties = Bit(33);
        public static readonly EveModelChanges ModelChanged = Bit(34);
        public static readonly EveModelChanges ModelChannel = Bit(35);
        public static readonly EveModelChanges ModelClipping = Bit(36);
        public static readonly EveModelChanges ModelGeometry = Bit(37);
        public static readonly EveModelChanges ModelLodUpdate = Bit(38);
        public static readonly EveModelChanges ModelMatrix = Bit(39);
        public static readonly EveModelChanges ModelOpacity = Bit(40);
        public static readonly EveModelChanges ModelPixelSize = Bit(41);
        public static readonly EveModelChanges ModelSectionPlane = Bit(42);
        public static readonly EveModelChanges ModelTimeFrame = Bit(43);
        public static readonly EveModelChanges ObjectStorageContent = Bit(44);
        public static readonly EveModelChanges ObjectsProperties = Bit(45);
        public static readonly EveModelChanges PROGRESS_CHANGED = Bit(46);
        public static readonly EveModelChanges Positions = Bit(47);
        public static readonly EveModelChanges Preview = Bit(48);
        public static readonly EveModelChanges ProjectionProperties = Bit(49);
        public static readonly EveModelChanges RENDERINGSTATE = Bit(50);
        public static readonly EveModelChanges RENDER_SETTINGS = Bit(51);
        public static readonly EveModelChanges Refresh = Bit(52);
        public static readonly EveModelChanges RelevantForRendering = Bit(53);
        public static readonly EveModelChanges RenderMode = Bit(54);
        public static readonly EveModelChanges RenderNeeded = Bit(55);
        public static readonly EveModelChanges RenderParameterChanged = Bit(56);
        public static readonly EveModelChanges RenderSettings = Bit(57);
        public static readonly EveModelChanges RenderState = Bit(58);
        public static readonly EveModelChanges Rendering = Bit(31);
        public static readonly EveModelChanges Rendering3D = Bit(60);
        public static readonly EveModelChanges RequestRenderContext = Bit(61);
        public static readonly EveModelChanges SCENE_CHANGED = Bit(62);
        public static readonly EveModelChanges SceneGeometry = Bit(63);
        public static readonly EveModelChanges SliceProperties = Bit(64);
        public static readonly EveModelChanges Stack = Bit(65);
        public static readonly EveModelChanges StateChanged = Bit(66);
        public static readonly EveModelChanges TimepointChanged = Bit(67);
        public static readonly EveModelChanges Transfer = Bit(68);
        public static readonly EveModelChanges TransferFunction = Bit(69);
        public static readonly EveModelChanges UI = Bit(70);
        public static readonly EveModelChanges UIElements = Bit(71);
        public static readonly EveModelChanges UIModelChanged = Bit(72);
        public static readonly EveModelChanges UISettings = Bit(73);
        public static readonly EveModelChanges UnknownChanges = Bit(74);
        public static readonly EveModelChanges User = Bit(75);
        public static readonly EveModelChanges Validation = Bit(76);
        public static readonly EveModelChanges ViewModelChanged = Bit(77);
        public static readonly EveModelChanges VisualAppearanceChange = Bit(78);
        public static readonly EveModelChanges VisualsChanged = Bit(79);
        public static readonly EveModelChanges VolumeResolution = Bit(80);
        public static readonly EveModelChanges eGeometryChanged = Bit(81);
        public static readonly EveModelChanges isReRenderNeeded = Bit(82);

        private static readonly string[] Names = { "Unspecified", "Surpressed", "Camera", "CameraChanged", "CameraClippingData", "CameraPositionChange", "CameraTransform", "ChannelModelAdd", "ChannelSettings", "ChannelsProperties", "ClippingPlanes", "ClippingRegion", "Color", "Data", "DataChanged", "EVE_MODEL_CHANNEL_PROPERTIES_CHANGED", "EVE_MODEL_CHANNEL_VISIBILITY_CHANGED", "EVE_MODEL_CLIPPING_CHANGED", "EVE_MODEL_FEEDBACK_CHANGED", "EVE_MODEL_ISOSURFACE_CHANGED", "EVE_MODEL_LIGHT_CHANGED", "EVE_MODEL_RENDER_MODE_CHANGED", "EVE_MODEL_RENDER_PROPERTIES_CHANGED", "EVE_MODEL_RENDER_SETTINGS_CHANGED", "EVE_MODEL_UI_CHANGED", "Geometries", "GeometryChanged", "GeometryContents", "GeometryDefinitionChanged", "GlobalChannelSettings", "InternalRenderMode", "Rendering", "Licence", "LightProperties", "ModelChanged", "ModelChannel", "ModelClipping", "ModelGeometry", "ModelLodUpdate", "ModelMatrix", "ModelOpacity", "ModelPixelSize", "ModelSectionPlane", "ModelTimeFrame", "ObjectStorageContent", "ObjectsProperties", "PROGRESS_CHANGED", "Positions", "Preview", "ProjectionProperties", "RENDERINGSTATE", "RENDER_SETTINGS", "Refresh", "RelevantForRendering", "RenderMode", "RenderNeeded", "RenderParameterChanged", "RenderSettings", "RenderState", "LayoutStyle", "Rendering3D", "RequestRenderContext", "SCENE_CHANGED", "SceneGeometry", "SliceProperties", "Stack", "StateChanged", "TimepointChanged", "Transfer", "TransferFunction", "UI", "UIElements", "UIModelChanged", "UISettings", "UnknownChanges", "User", "Validation", "ViewModelChanged", "VisualAppearanceChange", "VisualsChanged", "VolumeResolution", "eGeometryChanged", "isReRenderNeeded" };

        public bool HasFlag(EveModelChanges flag) => (this & flag) == flag;

        // The viewer's services gather pending kinds in an int: it carries the first 32 kinds
        // (Camera and Rendering among them).
        public static explicit operator int(EveModelChanges c) => unchecked((int)(uint)c._low);

        public static explicit operator EveModelChanges(int i) => new EveModelChanges(unchecked((uint)i), 0);

        public static EveModelChanges operator |(EveModelChanges a, EveModelChanges b) => new EveModelChanges(a._low | b._low, a._high | b._high);
        public static EveModelChanges operator &(EveModelChanges a, EveModelChanges b) => new EveModelChanges(a._low & b._low, a._high & b._high);
        public static EveModelChanges operator ~(EveModelChanges a) => new EveModelChanges(~a._low, ~a._high);
        public static bool operator ==(EveModelChanges a, EveModelChanges b) => a.Equals(b);
        public static bool operator !=(EveModelChanges a, EveModelChanges b) => !a.Equals(b);

        public bool Equals(EveModelChanges other) => _low == other._low && _high == other._high;
        public override bool Equals(object obj) => obj is EveModelChanges other && Equals(other);
        public override int GetHashCode() => (_low ^ (_high * 31)).GetHashCode();

        public override string ToString()
        {
            var set = new List<string>();
            for (int i = 0; i < Names.Length; i++)
                if (HasFlag(Bit(i))) set.Add(Names[i]);
            return set.Count == 0 ? nameof(None) : string.Join(", ", set);
        }
    }
}
