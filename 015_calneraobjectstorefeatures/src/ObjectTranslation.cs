/*
 * Describes and applies a move of a storage object in time, plane (Z), location (X/Y) and scope.
 * ObjectTranslation holds the target values and a Fields bit set that records which parts are in
 * use. Setting an absolute value clears its delta, and setting a delta to zero or empty clears the
 * delta's flag. ObjectTranslationHelper.Apply reads these flags to work out the frame, Z and X/Y
 * deltas for one object. It then shifts the object's bounds or geometries and any track or trace
 * layout, moves the object and its tags into the target scope, and returns the deltas as an
 * ObjectTranslationUndoEntry.
 */
using System;
using System.Drawing;
using calnera.objectstore.geometry;
using calnera.objectstore.track;
using calnera.objectstore.trace;

namespace calnera.objectstore.features
{
    public class ObjectTranslation
    {
        private int m_plane;
        private int m_planeDelta;
        private int m_frame;
        private int m_frameDelta;
        private Point m_location;
        private Size m_locationDelta;
        private ScopeID m_scopeId;
        private bool m_autoshift;
        /// <summary>
        /// The default distance of the auto-shift in Apply, used for both X and Y.
        /// </summary>
        private int m_autoShiftValue = 10;
        private Fields m_fields = Fields.None;
        private Point m_locationOffset = Point.Empty;


        public ObjectTranslation()
        {
        }

        /// <summary>
        /// Copies every field, including the flag set, so the copy reports the same Use* state; the
        /// Point and Size fields are structs and are copied by value.
        /// </summary>
        public ObjectTranslation(ObjectTranslation other)
        {
            this.m_plane = other.m_plane;
            this.m_planeDelta = other.m_planeDelta;
            this.m_frame = other.m_frame;
            this.m_frameDelta = other.m_frameDelta;
            this.m_location = other.m_location;
            this.m_locationDelta = other.m_locationDelta;
            this.m_scopeId = other.m_scopeId;
            this.m_autoshift = other.m_autoshift;
            this.m_autoShiftValue = other.m_autoShiftValue;
            this.m_fields = other.m_fields;
            this.m_locationOffset = other.m_locationOffset;
        }


        /// <summary>
        /// True only while no flag is set; the auto-shift settings don't count, so an empty
        /// translation with AutoShiftEnabled can still shift objects in Apply.
        /// </summary>
        public bool IsEmpty
        {
            get { return m_fields == Fields.None; }
        }

        /// <summary>
        /// Each delta flag contains the bit of its absolute flag, so setting FrameDelta also makes
        /// UseFrame true, and HasFlag(FrameDelta) needs both bits; clearing a delta with
        /// SetFlag(..., false) removes both bits, so the absolute flag is cleared as well.
        /// </summary>
        [Flags]
        public enum Fields
        {
            None = 0,
            Scope = 1,
            Frame = 2,
            FrameDelta = 2 | 4,
            Plane = 8,
            PlaneDelta = 8 | 16,
            Location = 32,
            LocationDelta = 32 | 64,
            LocationOffset = 128,
        };

        public ScopeID ScopeId
        {
            get { return m_scopeId; }
            set { m_scopeId = value; SetFlag(Fields.Scope); }
        }
        public bool UseScope => HasFlag(Fields.Scope);

        public int Plane
        {
            get => m_plane;
            set
            {
                // As with Frame, the delta must be cleared before the Plane flag is set, because
                // clearing PlaneDelta also removes the Plane bit.
                PlaneDelta = 0;
                m_plane = value;
                SetFlag(Fields.Plane);
            }
        }

        public bool UsePlane => (m_fields & Fields.Plane) == Fields.Plane;

        public int PlaneDelta
        {
            get => m_planeDelta;
            set
            {
                m_planeDelta = value;
                SetFlag(Fields.PlaneDelta, value != 0);
            }
        }

        public bool UsePlaneDelta => HasFlag(Fields.PlaneDelta);

        public int Frame
        {
            get => m_frame;
            set
            {
                // The order matters: FrameDelta = 0 clears bits 2 and 4, which includes the Frame
                // bit, so the Frame flag has to be set after it.
                FrameDelta = 0;
                m_frame = value;
                SetFlag(Fields.Frame);
            }
        }
        public bool UseFrame => HasFlag(Fields.Frame);

        public int FrameDelta
        {
            get => m_frameDelta;
            set
            {
                m_frameDelta = value;
                SetFlag(Fields.FrameDelta, value != 0);
            }
        }

        public bool UseFrameDelta => HasFlag(Fields.FrameDelta);

        public Point Location
        {
            get => m_location;
            set
            {
                // Clearing the delta first also removes the Location bit, so the Location flag is
                // set afterwards.
                LocationDelta = Size.Empty;
                m_location = value;
                SetFlag(Fields.Location);
            }
        }

        /// <summary>
        /// This can be toggled directly without changing the stored offset, whereas assigning an
        /// empty LocationOffset clears the flag.
        /// </summary>
        public bool UseLocationOffset
        {
            get => HasFlag(Fields.LocationOffset);
            set => SetFlag(Fields.LocationOffset, value);
        }

        public Point LocationOffset
        {
            get { return m_locationOffset; }
            set { m_locationOffset = value; SetFlag(Fields.LocationOffset, !m_locationOffset.IsEmpty); }
        }

        public Size LocationDelta
        {
            get => m_locationDelta;
            set
            {
                m_locationDelta = value;
                SetFlag(Fields.LocationDelta, !value.IsEmpty);
            }
        }

        public bool UseLocation => HasFlag(Fields.Location);
        public bool UseLocationDelta => HasFlag(Fields.LocationDelta);

        public bool AutoShiftEnabled
        {
            get => m_autoshift;
            set { m_autoshift = value; }
        }

        public int AutoShiftValue
        {
            get => m_autoShiftValue;
            set { m_autoShiftValue = value; }
        }

        private bool HasFlag(Fields flag) => (m_fields & flag) == flag;

        private void SetFlag(Fields flag, bool value = true)
        {
            if (value)
            {
                m_fields |= flag;
            }
            else
            {
                m_fields &= ~flag;
            }
        }
    }

    public static class ObjectTranslationHelper
    {
        /// <summary>
        ///	Moves an object by the given translation.
        /// </summary>
        /// <param name="translation"></param>
        /// <param name="obj"></param>
        /// <returns>An entry holding the applied deltas, or null if no object is given.</returns>
        public static ObjectTranslationUndoEntry Apply(ObjectTranslation translation, StorageObject obj)
        {
            if (obj == null)
                return null;

            // An explicit FrameDelta wins, and it has to be checked first because its flag also
            // makes UseFrame true. An absolute Frame becomes the distance from the object's start
            // T1: for example, Frame 50 with T1 = 40 gives +10. Both T1 and T2 are moved, so the
            // duration is kept.
            int timeDelta = 0;
            if (translation.UseFrameDelta)
                timeDelta = translation.FrameDelta;
            else if (translation.UseFrame)
                timeDelta = translation.Frame - obj.Bounds.T1;

            if (timeDelta != 0)
            {
                // Time Delta might be zero if the object is already at the right time position.
                obj.Bounds.T1 += timeDelta;
                obj.Bounds.T2 += timeDelta;
            }

            int deltaX = 0;
            int deltaY = 0;
            int deltaZ = 0;

            bool nothingChanged;

            if(translation.UsePlaneDelta)
            {
                deltaZ = translation.PlaneDelta;
            }
            else
            {
                if (translation.UsePlane)
                {
                    // An absolute plane aims the integer midpoint of Z1..Z2 at the target: for
                    // example, Z1 = 2 and Z2 = 7 give z = 2 + 5/2 = 4, so Plane 10 gives deltaZ =
                    // 6.
                    int minZ = obj.Bounds.Z1;
                    int maxZ = obj.Bounds.Z2;
                    int z = minZ + (maxZ - minZ) / 2;
                    deltaZ = translation.Plane - z;
                }
            }

            // Auto-shift applies only when no absolute location is set and nothing else really
            // moves the object, meaning no plane change, no frame change, and a scope that is
            // either unused or unchanged. It writes LocationDelta onto the translation itself.
            // Because that flag includes the Location bit, UseLocation is true afterwards, so on
            // later calls with the same translation this branch is skipped and the stored delta is
            // used as it is.
            if (translation.AutoShiftEnabled && !translation.UseLocation && (!translation.UsePlane || deltaZ == 0) && (!translation.UseFrame || timeDelta == 0) && (!translation.UseScope || obj.ScopeID == translation.ScopeId))
            {
                translation.LocationDelta = new Size(translation.AutoShiftValue, translation.AutoShiftValue);
            }

            if(translation.UseLocationDelta)
            {
                deltaX = translation.LocationDelta.Width;
                deltaY = translation.LocationDelta.Height;
            }
            else
            {
                if (translation.UseLocation)
                {
                    // An absolute location moves the X and Y midpoints of the bounds onto the
                    // target, computed in the same way as for Z.
                    int minX = obj.Bounds.X1;
                    int maxX = obj.Bounds.X2;
                    int x = minX + ((maxX - minX) / 2);
                    deltaX = translation.Location.X - x;
                    int minY = obj.Bounds.Y1;
                    int maxY = obj.Bounds.Y2;
                    int y = minY + ((maxY - minY) / 2);
                    deltaY = translation.Location.Y - y;
                }
            }

            // The offset is added on top of whichever delta was chosen, including an auto-shift or
            // zero.
            if (translation.UseLocationOffset)
            {
                deltaX += translation.LocationOffset.X;
                deltaY += translation.LocationOffset.Y;
            }

            nothingChanged = deltaX == 0 && deltaY == 0 && deltaZ == 0;
            if (!nothingChanged)
            {
                // Objects that have geometries are moved through them, after which UpdateBounds is
                // called; objects without geometries have only their bounds shifted.
                if (obj.Geometries?.Count > 0)
                {
                    foreach(Geometry geometry in obj.Geometries)
                    {
                        geometry.Translate(deltaX, deltaY, deltaZ);
                    }
                    obj.UpdateBounds();
                }
                else
                {
                    obj.Bounds.X1 += deltaX;
                    obj.Bounds.X2 += deltaX;
                    obj.Bounds.Y1 += deltaY;
                    obj.Bounds.Y2 += deltaY;
                    obj.Bounds.Z1 += deltaZ;
                    obj.Bounds.Z2 += deltaZ;
                }
            }

            // Track layouts also receive the time delta, so they are transformed when either space
            // or time changed; trace layouts are transformed only when space changed.
            if(!nothingChanged || timeDelta != 0)
            {
                var trackObject = obj as TrackObject;
                if (trackObject != null)
                {
                    
                    TrackTransformations.Transform(trackObject.Layout, 0, 0, 0, deltaX, deltaY, deltaZ, 1, 1, 1, timeDelta);
                }
            }

            if(!nothingChanged)
            {
                var traceObject =  obj as TraceObject;
                if (traceObject != null)
                {
                    TraceTransformations.Transform(traceObject.Layout, 0, 0, 0, deltaX, deltaY, deltaZ, 1, 1, 1);
                }
            }

            if (translation.UseScope)
            {
                // apply new scope and id (0) as new maximum id for scope is not known yet.
                obj.ScopeID = translation.ScopeId;
                if (obj.Tags != null)
                {
                    foreach (var tag in obj.Tags)
                    {
                        // Only tags from another scope are moved; tags already in the target scope
                        // keep their Id.
                        if (tag.ScopeID != translation.ScopeId)
                        {
                            tag.ScopeID = translation.ScopeId;
                            tag.Id = 0;
                        }
                    }
                }
            }

            // The entry holds the deltas actually used, including any auto-shift and offset; the
            // changes to scope and tags are not recorded in it.
            return new ObjectTranslationUndoEntry()
            {
                DeltaX = deltaX,
                DeltaY = deltaY,
                DeltaZ = deltaZ,
                DeltaT = timeDelta
            };
        }
    }

    /// <summary>
    /// A plain record of the X, Y, Z and time deltas that one Apply call used.
    /// </summary>
    public class ObjectTranslationUndoEntry
    {
        public int DeltaX;
        public int DeltaY;
        public int DeltaZ;
        public int DeltaT;
    }
}
