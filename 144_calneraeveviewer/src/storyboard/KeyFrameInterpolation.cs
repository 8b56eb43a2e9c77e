/*
 * Turns a storyboard of keyframes into one synthesized keyframe for a given movie time. GetFrame
 * first finds the keyframe whose time span contains that time and stores its index in m_info. It
 * then searches outward from that index separately for camera, frame, opacity and slices keyframes
 * whose mode is not Hold. The Interpolate* methods read those stored pairs to ease each property
 * and fill a new Bookmark. Lighting and object properties are taken from the current keyframe and
 * its list neighbour instead. The index search must therefore run before the pair searches, and
 * the pair searches before the Interpolate* calls.
 */
using calnera.eveviewer.bookmarks;
using System;
using System.Collections.Generic;
using System.Linq;
using SdxVector2 = SharpDX.Vector2;
using SdxVector3 = SharpDX.Vector3;
using SdxDrawVector2 = System.Drawing.Point;
using SdxDrawVector2F = System.Drawing.PointF;
using System.Drawing;

namespace calnera.eveviewer.storyboard
{
    class KeyFrameInterpolation
    {
        /// <summary>
        /// Per-call scratch state shared between GetFrame and the Interpolate* methods. Each
        /// Start/End pair is the nearest non-Hold keyframe for that property at or before the
        /// current index and after it. GetFrame overwrites every field on each call, so values only
        /// hold for the most recent call.
        /// </summary>
        private class InterpolationInfo
        {
            public Keyframe CameraStart, CameraEnd;
            public Keyframe FrameStart, FrameEnd;
            public Keyframe OpacityStart, OpacityEnd;
            public Keyframe SlicesStart, SlicesEnd;
            /// <summary>
            /// Keyframe whose StartTime to EndTime span contains the requested movie time; its
            /// render modes are copied into the result.
            /// </summary>
            public Keyframe CurrentFrame = null;
            /// <summary>
            /// Index of CurrentFrame in m_keyframes; the pair searches walk backward and forward
            /// from here.
            /// </summary>
            public int CurrentFrameIndex;
        }


        /// <summary>
        /// The list passed to the constructor is kept by reference, so later changes to it are seen
        /// by the next GetFrame call.
        /// </summary>
        private IList<Keyframe> m_keyframes;
        private InterpolationInfo m_info = new InterpolationInfo();

        public KeyFrameInterpolation(IList<Keyframe> keyframes)
        {
            m_keyframes = keyframes;
        }

        /// <summary>
        /// Scans every keyframe rather than stopping at the first hit. If several spans contain the
        /// time, the last one wins. k2 is the following keyframe, or k1 itself when k1 is the last.
        /// Both stay null when no span contains the time.
        /// </summary>
        public void FindCurrentKeyframePair(TimeSpan time, out Keyframe k1, out Keyframe k2 )
        {
			k1 = null;
			k2 = null;

			for (int i = 0;  i < m_keyframes.Count; i++)
			{
				Keyframe t1 = m_keyframes[i];
				// Clamping to Count - 1 makes the last keyframe pair with itself instead of
				// indexing past the end.
				Keyframe t2 = m_keyframes[Math.Min(m_keyframes.Count - 1, i + 1)];

				if(t1.StartTime <= time && time < t1.EndTime)
				{
					k1 = t1;
					k2 = t2;
				}
			}
        }


        /// <summary>
        /// Returns null for an empty list or a time outside every keyframe span; otherwise returns
        /// a new Keyframe that shares no Bookmark with the stored ones.
        /// </summary>
        public Keyframe GetFrame(TimeSpan movieTime, bool useCRS)
        {
            if (m_keyframes.Count == 0)
                return null;

            // Must come first: FindInterpolation, FindInterpolationEx and the later neighbour
            // lookups all read CurrentFrameIndex.
            m_info.CurrentFrameIndex = FindIndex(movieTime, 0);

            if (m_info.CurrentFrameIndex < 0)
                return null;

            m_info.CurrentFrame = m_keyframes[m_info.CurrentFrameIndex];

            // Each property is eased between its own nearest non-Hold keyframes, so a Hold
            // keyframe in between does not interrupt that property's transition.
            FindInterpolation(ref m_info.CameraStart, ref m_info.CameraEnd, x => x.CameraMode != InterpolationMode.Hold);
            FindInterpolation(ref m_info.FrameStart, ref m_info.FrameEnd, x => x.FrameMode != InterpolationMode.Hold);
            FindInterpolation(ref m_info.OpacityStart, ref m_info.OpacityEnd, x => x.OpacityMode != InterpolationMode.Hold);
            FindInterpolation(ref m_info.SlicesStart, ref m_info.SlicesEnd, x => x.SlicesMode != InterpolationMode.Hold);

            Keyframe keyframe = new Keyframe();
            keyframe.Bookmark = new calnera.eveviewer.bookmarks.Bookmark();

            // The spline path needs at least three keyframes. With two or fewer, the plain
            // two-point camera blend between CameraStart and CameraEnd is used.
            if(useCRS && m_keyframes.Count > 2)
            {
                var list = FindInterpolationEx(k => k.CameraMode != InterpolationMode.Hold);

                InterpolateCameraCRS(keyframe, list[0], list[1], list[2], list[3], movieTime);
            }
            else
            {
                InterpolateCamera(keyframe, m_info.CameraStart, m_info.CameraEnd, movieTime);
            }
            InterpolateFrame(keyframe, movieTime);
            InterpolateOpacity(keyframe, movieTime);
            InterpolateSlices(keyframe, movieTime);

            int idx = m_info.CurrentFrameIndex;
            // Object properties and lighting use the current keyframe and the next one in the list
            // regardless of their modes; the last keyframe pairs with itself.
            InterpolateObjectProperties(keyframe, m_keyframes[idx], m_keyframes[Math.Min(m_keyframes.Count -1, idx + 1)], movieTime);
            InterpolateLight(keyframe, m_keyframes[idx], m_keyframes[Math.Min(m_keyframes.Count - 1, idx + 1)], movieTime);


            // Render and volumetric enhancement modes are not blended; they switch at keyframe
            // boundaries.
            keyframe.Bookmark.RenderMode = m_info.CurrentFrame.Bookmark.RenderMode;
            keyframe.Bookmark.VolumetricEnhancementMode = m_info.CurrentFrame.Bookmark.VolumetricEnhancementMode;



            return keyframe;
        }

        /// <summary>
        /// Linear search starting at index, clamped to zero, for the first keyframe whose half-open
        /// span [StartTime, EndTime) contains time; returns -1 when none does.
        /// </summary>
        private int FindIndex(TimeSpan time, int index)
        {
            for (int i = Math.Max(0, index); i < m_keyframes.Count; i++)
            {
                var currentFrame = m_keyframes[i];
                if (currentFrame.StartTime <= time && time < currentFrame.EndTime)
                {
                    return i;
                }
            }
            return -1;
        }


        /// <summary>
        /// start is the nearest matching keyframe at or before CurrentFrameIndex, or the first
        /// keyframe if none matches. end is the nearest match after the current index, or start if
        /// none. For example, with modes [Linear, Hold, Hold, Linear] and current index 2, start is
        /// keyframe 0 and end is keyframe 3.
        /// </summary>
        private void FindInterpolation(ref Keyframe start, ref Keyframe end, Func<Keyframe, bool> predicate)
        {
            if (m_keyframes.Count == 0)
            {
                start = null;
                end = null;
                return;
            }

            start = m_keyframes[0];
            for (int i = m_info.CurrentFrameIndex; i >= 0; i--)
            {
                Keyframe kf  = m_keyframes[i];
                if (predicate(kf))
                {
                    start = kf;
                    break;
                }
            }

            // Defaulting end to start makes start and end the same keyframe after the last match,
            // so the property holds the start keyframe's values.
            end = start;
            for (int i = m_info.CurrentFrameIndex + 1; i < m_keyframes.Count; i++)
            {
                Keyframe kf = m_keyframes[i];
                if (predicate(kf))
                {
                    end = kf;
                    break;
                }
            }
        }


        /// <summary>
        /// Missing neighbours at either end are filled from the first or last matching keyframe;
        /// if no keyframe matches the predicate they fall back to the first keyframe.
        /// </summary>
        private Keyframe[] FindInterpolationEx(Func<Keyframe, bool> predicate)
        {
            // fill c0, c1, c2, c3 with the keyframes of given type around m_info.CurrentFrameIndex
            Keyframe[] interpolation = new Keyframe[4];

            if (m_keyframes.Count == 0)
            {
                return interpolation;
            }

            // find c1 and c0
            for (int index = m_info.CurrentFrameIndex; index >= 0; index--)
            {
                Keyframe keyframe = m_keyframes[index];
                if (predicate(keyframe))
                {
                    if (interpolation[1] == null)
                    {
                        interpolation[1] = keyframe;
                    }
                    else
                    {
                        interpolation[0] = keyframe;
                        break;
                    }


                }
            }

            // -- find c2 and c3
            for (int index = m_info.CurrentFrameIndex + 1; index < m_keyframes.Count; index++)
            {
                Keyframe keyframe = m_keyframes[index];
                if (predicate(keyframe))
                {
                    // found the end point
                    if (interpolation[2] == null)
                    {
                        interpolation[2] = keyframe;
                    }
                    else
                    {
                        interpolation[3] = keyframe;
                        break;
                    }
                }
            }


            // fill missing values
            if (interpolation[0] == null)
            {
                interpolation[0] = m_keyframes.FirstOrDefault(predicate) ?? m_keyframes[0];
            }
            if (interpolation[1] == null)
            {
                interpolation[1] = m_keyframes.FirstOrDefault(predicate) ?? m_keyframes[0];
            }
            if (interpolation[2] == null)
            {
                interpolation[2] = m_keyframes.LastOrDefault(predicate) ?? m_keyframes[0];
            }
            if (interpolation[3] == null)
            {
                interpolation[3] = m_keyframes.LastOrDefault(predicate) ?? m_keyframes[0];
            }

            return interpolation;

        }


        /// <summary>
        /// Eases a 0-to-1 weight across the c1 to c2 span using c1's camera mode, then blends the
        /// four cameras with the CRS interpolation. c0 and c3 only shape the curve at the segment
        /// ends.
        /// </summary>
        private void InterpolateCameraCRS(Keyframe resultFrame, Keyframe c0, Keyframe c1, Keyframe c2, Keyframe c3, TimeSpan movieTime)
        {
            Tweener.EaseFunctionType ef = ToTweener(c1.CameraMode);

            // Time is measured from c1's start, not the current keyframe's, so the weight spans
            // the whole c1 to c2 gap, across any Hold keyframes in between.
            double seconds = (movieTime - c1.StartTime).TotalSeconds;
            double durationSeconds = (c2.StartTime - c1.StartTime).TotalSeconds;
            float c = (float)Tweener.easeFunction(ef, seconds, 0, 1, durationSeconds);

            resultFrame.Bookmark.Camera0301 = CameraInterpolation.InterpolateCRS(c0.Bookmark.Camera0301, c1.Bookmark.Camera0301, c2.Bookmark.Camera0301, c3.Bookmark.Camera0301, c);
        }


       

        /// <summary>
        /// Two-point camera blend. The eased weight comes from begin 0, change 1 over the c1 to c2
        /// start-time gap, and is passed to CameraInterpolation.Interpolate.
        /// </summary>
        private void InterpolateCamera(Keyframe keyFrame, Keyframe c1, Keyframe c2, TimeSpan movieTime)
        {
            Tweener.EaseFunctionType ef = ToTweener(c1.CameraMode);

            {
                double seconds = (movieTime - c1.StartTime).TotalSeconds;
                double durationSeconds = (c2.StartTime - c1.StartTime).TotalSeconds;
                float c = (float)Tweener.easeFunction(ef, seconds, 0, 1, durationSeconds);
                keyFrame.Bookmark.Camera0301 = CameraInterpolation.Interpolate(c1.Bookmark.Camera0301, c2.Bookmark.Camera0301, c);
            }
        }

        /// <summary>
        /// Eases the volume timepoint from FrameStart to FrameEnd. The result is rounded to the
        /// nearest whole timepoint, so a halfway value of 4.5 between 3 and 6 becomes 4 under
        /// Math.Round's default to-even rounding.
        /// </summary>
        private void InterpolateFrame(Keyframe keyframe, TimeSpan movieTime)
        {
            Keyframe start = m_info.FrameStart;
            Keyframe end = m_info.FrameEnd;
            Tweener.EaseFunctionType ef = ToTweener(start.FrameMode);
            double seconds = (movieTime - start.StartTime).TotalSeconds;
            double durationSeconds = (end.StartTime - start.StartTime).TotalSeconds;
            double interpolation = Tweener.easeFunction(ef, seconds, start.Bookmark.Timepoint, end.Bookmark.Timepoint - start.Bookmark.Timepoint, durationSeconds);
            keyframe.Bookmark.Timepoint = (int)Math.Round(interpolation);
        }

        /// <summary>
        /// Builds one channel per channel of the start keyframe, easing each opacity transfer-curve
        /// point from start to end. A loop index beyond the end keyframe's channel count ends the
        /// method, and the slots from there on stay null.
        /// </summary>
        private void InterpolateOpacity(Keyframe keyframe, TimeSpan movieTime)
        {
            Keyframe start = m_info.OpacityStart;
            Keyframe end = m_info.OpacityEnd;
            Tweener.EaseFunctionType ef = ToTweener(start.OpacityMode);
            double seconds = (movieTime - start.StartTime).TotalSeconds;
            double durationSeconds = (end.StartTime - start.StartTime).TotalSeconds;

            keyframe.Bookmark.Channels = new ChannelProperties[start.Bookmark.Channels.Length];
            for (int i = 0; i < start.Bookmark.Channels.Length; i++)
            {
                if (i >= end.Bookmark.Channels.Length)
                    return;

                ChannelProperties channelStart = start.Bookmark.Channels[i];
                // At exactly the start time the start channel is used on both sides, so the result
                // equals the start curve even when the two curves differ in point count.
                ChannelProperties channelEnd = seconds == 0.0 ? channelStart : end.Bookmark.Channels[i];
                ChannelProperties result = channelStart.CopyNoItf();

                var p1 = channelStart.ItfProperties.OpacityPoints;
                var p2 = channelEnd.ItfProperties.OpacityPoints;

                // Point-wise easing needs equal counts. The shorter list is padded with points
                // lying on its own curve until both match.
                if (p1.Length != p2.Length)
                {
                    // expand curves
                    List<SdxDrawVector2F> psrc = p1.ToList();
                    List<SdxDrawVector2F> ptrg = p2.ToList();
                    // plist refers to one of the two copies, so ExpandPointList grows that copy in
                    // place before both are turned back into arrays.
                    List<SdxDrawVector2F> plist = p1.Length < p2.Length
                        ? psrc
                        : ptrg;
                    ExpandPointList(plist, Math.Max(psrc.Count, ptrg.Count));

                    p1 = psrc.ToArray();
                    p2 = ptrg.ToArray();
                }

                // interpolate from channel a to channel b

                result.ItfProperties = new ItfProperties();
                result.ItfProperties.OpacityPoints = new System.Drawing.PointF[p1.Length];
                for (int j = 0; j < p1.Length; j++)
                {
                    float x = (float)Tweener.easeFunction(ef, seconds, p1[j].X, p2[j].X - p1[j].X, durationSeconds);
                    float y = (float)Tweener.easeFunction(ef, seconds, p1[j].Y, p2[j].Y - p1[j].Y, durationSeconds);
                    result.ItfProperties.OpacityPoints[j] = new System.Drawing.PointF(x, y);
                }



                keyframe.Bookmark.Channels[i] = result;
            }
        }

        /// <summary>
        /// Repeatedly splits the longest segment at its midpoint X, takes Y from the existing curve
        /// there, then re-sorts by X so the next segment search sees neighbours in order. Each pass
        /// adds one point, so the loop only ends if targetCount is at least the starting count.
        /// </summary>
        private void ExpandPointList(List<SdxDrawVector2F> list, int targetCount)
        {
            while (list.Count != targetCount)
            {
                // find largest segment
                float X = FindBestInsertPoint(list);

                //find closest Y
                float Y = SampleValue(list, X);

                list.Add(new SdxDrawVector2F(X, Y));

                // sort again
                list.Sort(delegate (SdxDrawVector2F p1, SdxDrawVector2F p2)
                {
                    return p1.X.CompareTo(p2.X);
                });
            }
        }


        /// <summary>
        /// Returns the X midpoint of the longest segment, measured by 2D length rather than X
        /// width. For (0,0),(10,0),(12,5) the lengths are 10 and about 5.39, so it returns 5. An
        /// empty list yields 0 and a single point yields its X plus 1.
        /// </summary>
        private float FindBestInsertPoint(List<SdxDrawVector2F> list)
        {
            if (list.Count == 0)
                return 0;

            if (list.Count == 1)
                return list[0].X + 1;


            // Starting at float.MinValue ensures the first segment always becomes the current
            // maximum.
            float lengthMax = float.MinValue;
            float xMax = 0;

            // find largest segment
            for (int i = 0; i < list.Count - 1; i++)
            {
                SdxVector2 p1 = new SdxVector2(list[i].X, list[i].Y);
                SdxVector2 p2 = new SdxVector2(list[i + 1].X, list[i + 1].Y);
                float length = (p2 - p1).Length();
                if (length > lengthMax)
                {
                    lengthMax = length;
                    xMax = (p1.X + p2.X) * 0.5f;
                }
            }

            return xMax;
        }

        /// <summary>
        /// Piecewise-linear lookup. X left of the first point or right of the last takes that end
        /// point's Y, and an existing point with the same X returns its Y. Otherwise the nearest
        /// points on each side are blended.
        /// </summary>
        private float SampleValue(List<SdxDrawVector2F> curve, float X)
        {
            if (curve.Count == 0)
                return 0;

            // left out of bounds
            if (X < curve[0].X)
                return curve[0].Y;

            // right out of bounds
            if (X > curve[curve.Count - 1].X)
                return curve[curve.Count - 1].Y;

            // exact match
            if (curve.Count(p => p.X == X) > 0)
                return curve.First(p => p.X == X).Y;


            // The scan narrows these two bounds to the closest points below and above X. For curve
            // (0,0),(10,1) and X = 4, no point is closer, so w = 0.4 and Y = 0.4.
            SdxDrawVector2F p1 = curve[0];
            SdxDrawVector2F p2 = curve[curve.Count - 1];

            for (int i = 0; i < curve.Count; i++)
            {
                SdxDrawVector2F p = curve[i];
                if (p.X < X && p.X > p1.X)
                    p1 = p;
                if (p.X > X && p.X < p2.X)
                    p2 = p;
            }

            float w = (X - p1.X) / (p2.X - p1.X);
            float Y = p1.Y + (p2.Y - p1.Y) * w;

            return Y;
        }

        /// <summary>
        /// Object properties are not blended: the result gets a copy of the start keyframe's
        /// properties.
        /// </summary>
        private void InterpolateObjectProperties(Keyframe result, Keyframe start, Keyframe end, TimeSpan movieTime)
        {
            ObjectProperties objectProperties = start.Bookmark.ObjectProperties.Copy();

            result.Bookmark.ObjectProperties = objectProperties;
        }

        /// <summary>
        /// Lighting always eases linearly, whatever the keyframes' modes, between start and the
        /// given end keyframe over their start-time gap. Fields not set below keep the copied start
        /// values.
        /// </summary>
        private void InterpolateLight(Keyframe result, Keyframe start, Keyframe end, TimeSpan movieTime)
        {
            Tweener.EaseFunctionType ef = ToTweener(InterpolationMode.Linear);

            double seconds = (movieTime - start.StartTime).TotalSeconds;
            double durationSeconds = (end.StartTime - start.StartTime).TotalSeconds;

            LightingProperties lightStart = start.Bookmark.Lighting;
            LightingProperties lightEnd = end.Bookmark.Lighting;
            LightingProperties lightResult = lightStart.Copy();

            lightResult.Azimuth = Interpolate(ef, seconds, lightStart.Azimuth, lightEnd.Azimuth, durationSeconds);
            lightResult.Elongation = Interpolate(ef, seconds, lightStart.Elongation, lightEnd.Elongation, durationSeconds);
            lightResult.Intensity = Interpolate(ef, seconds, lightStart.Intensity, lightEnd.Intensity, durationSeconds);
            lightResult.VolumetricAmbientStrength = Interpolate(ef, seconds, lightStart.VolumetricAmbientStrength, lightEnd.VolumetricAmbientStrength, durationSeconds);
            lightResult.VolumetricDiffuseStrength = Interpolate(ef, seconds, lightStart.VolumetricDiffuseStrength, lightEnd.VolumetricDiffuseStrength, durationSeconds);
            lightResult.VolumetricSpecularStrength = Interpolate(ef, seconds, lightStart.VolumetricSpecularStrength, lightEnd.VolumetricSpecularStrength, durationSeconds);
            lightResult.GeometryAmbientStrength = Interpolate(ef, seconds, lightStart.GeometryAmbientStrength, lightEnd.GeometryAmbientStrength, durationSeconds);
            lightResult.GeometryDiffuseStrength = Interpolate(ef, seconds, lightStart.GeometryDiffuseStrength, lightEnd.GeometryDiffuseStrength, durationSeconds);
            lightResult.GeometrySpecularStrength = Interpolate(ef, seconds, lightStart.GeometrySpecularStrength, lightEnd.GeometrySpecularStrength, durationSeconds);
            lightResult.VolumeShininess = Interpolate(ef, seconds, lightStart.VolumeShininess, lightEnd.VolumeShininess, durationSeconds);
            lightResult.GeometryShininess = Interpolate(ef, seconds, lightStart.GeometryShininess, lightEnd.GeometryShininess, durationSeconds);
            lightResult.Exposure = Interpolate(ef, seconds, lightStart.Exposure, lightEnd.Exposure, durationSeconds);
            
            lightResult.WhitePointCorrection = Interpolate(ef, seconds, lightStart.WhitePointCorrection, lightEnd.WhitePointCorrection, durationSeconds);

            lightResult.ShadowBoost       = Interpolate(ef, seconds, lightStart.ShadowBoost, lightEnd.ShadowBoost, durationSeconds);
            lightResult.Color             = Interpolate(ef, seconds, lightStart.Color, lightEnd.Color, durationSeconds);
            lightResult.Lightmode = lightStart.Lightmode; // no (bool) interpolation
            result.Bookmark.Lighting = lightResult;
        }

        /// <summary>
        /// Eases the two angles and the position of each of the three slice planes between
        /// SlicesStart and SlicesEnd. Other slice fields come from a copy of the start slice.
        /// </summary>
        private void InterpolateSlices(Keyframe keyframe, TimeSpan movieTime)
        {
            Keyframe start = m_info.SlicesStart;
            Keyframe end = m_info.SlicesEnd;
            Tweener.EaseFunctionType ef = ToTweener(start.SlicesMode);
            double seconds = (movieTime - start.StartTime).TotalSeconds;
            double durationSeconds = (end.StartTime - start.StartTime).TotalSeconds;

            SliceProperties[] sliceStart = new SliceProperties[] { start.Bookmark.Slice1, start.Bookmark.Slice2, start.Bookmark.Slice3, };
            SliceProperties[] sliceEnd = new SliceProperties[] { end.Bookmark.Slice1, end.Bookmark.Slice2, end.Bookmark.Slice3 };
            SliceProperties[] sliceResult = new SliceProperties[3];

            for (int i = 0; i < 3; i++)
            {
                SliceProperties startProps = sliceStart[i];
                SliceProperties endProps = sliceEnd[i];
                SliceProperties resultProps = sliceResult[i] = startProps.Copy();
                resultProps.Angle1 = (float)Tweener.easeFunction(ef, seconds, startProps.Angle1, endProps.Angle1 - startProps.Angle1, durationSeconds);
                resultProps.Angle2 = (float)Tweener.easeFunction(ef, seconds, startProps.Angle2, endProps.Angle2 - startProps.Angle2, durationSeconds);
                resultProps.Position = Interpolate(ef, seconds, startProps.Position, endProps.Position, durationSeconds);
            }

            keyframe.Bookmark.Slice1 = sliceResult[0];
            keyframe.Bookmark.Slice2 = sliceResult[1];
            keyframe.Bookmark.Slice3 = sliceResult[2];
        }

        /// <summary>
        /// Eases X, Y and Z independently with the same function and time.
        /// </summary>
        private SdxVector3 Interpolate(Tweener.EaseFunctionType easeFunc, double time, SdxVector3 start, SdxVector3 end, double duration)
        {
            SdxVector3 result = new SdxVector3
            {
                X = (float)Tweener.easeFunction(easeFunc, time, start.X, end.X - start.X, duration),
                Y = (float)Tweener.easeFunction(easeFunc, time, start.Y, end.Y - start.Y, duration),
                Z = (float)Tweener.easeFunction(easeFunc, time, start.Z, end.Z - start.Z, duration)
            };
            return result;
        }



        /// <summary>
        /// Scalar easing from start to end; the ease function receives start and the difference end
        /// - start.
        /// </summary>
        private float Interpolate(Tweener.EaseFunctionType easeFunc, double time, float start, float end, double duration)
        {
            float result = (float)Tweener.easeFunction(easeFunc, time, start, end - start, duration);
            return result;
        }

        /// <summary>
        /// Eases R, G and B separately and casts each result to byte. The output alpha is always
        /// 255, whatever the inputs' alpha.
        /// </summary>
        private Color Interpolate(Tweener.EaseFunctionType easeFunc, double time, Color start, Color end, double duration)
        {
            byte r = (byte)Tweener.easeFunction(easeFunc, time, start.R, end.R - start.R, duration);
            byte g = (byte)Tweener.easeFunction(easeFunc, time, start.G, end.G - start.G, duration);
            byte b = (byte)Tweener.easeFunction(easeFunc, time, start.B, end.B - start.B, duration);
            return Color.FromArgb(255, r, g, b);
        }

       

        /// <summary>
        /// Maps a keyframe interpolation mode to the easing function used by the Tweener. Any
        /// unlisted mode falls back to EASE_NONE, the same as Linear.
        /// </summary>
        private Tweener.EaseFunctionType ToTweener(InterpolationMode interpolation)
        {
            switch (interpolation)
            {
                case InterpolationMode.Hold:
                    return Tweener.EaseFunctionType.HOLD;
                case InterpolationMode.Linear:
                    return Tweener.EaseFunctionType.EASE_NONE;
                case InterpolationMode.Accelerated:
                    return Tweener.EaseFunctionType.EASE_IN_CUBIC;
                case InterpolationMode.Decelerated:
                    return Tweener.EaseFunctionType.EASE_OUT_CUBIC;
                case InterpolationMode.EaseInEaseOut:
                    return Tweener.EaseFunctionType.EASE_IN_OUT_CUBIC;
                default:
                    return Tweener.EaseFunctionType.EASE_NONE;
            }
        }
    }
}
