/*
 * Keeps the timeline tracks of an image's metadata, saves and loads them as "TimelineTrack" XML
 * elements, and writes event lists into a binary "EventList" attachment. Almost every instance
 * method locks on the collection itself, so callers that go through these methods are serialized
 * against each other. The three GetValidEventInformation overloads share one scheme. A path
 * "Root/Track/Rest" picks every track whose name contains "Track" and reads "Track/Rest" from each
 * element's event information. For the Linkam temperature and pressure paths, the time-based
 * overloads interpolate linearly between neighboring elements instead of returning a stored value.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Zenlelio.Micro;
using Zenlelio.Micro.Data;
using Zenlelio.Micro.Diagnostics;
using Zenlelio.Micro.Imaging;

namespace Zenlelio.Micro.Metadata
{
	/// <summary>
	///     TimelineTracksMetadataCollectionに記録されているコレクションです。
	/// </summary>
	public class TimelineTracksMetadataCollection : System.Collections.ObjectModel.Collection<TimelineTrackMetadata>, IXPersistable
	{
		/// <summary>
		///     The log tag
		/// </summary>
		private static readonly Microsoft.Extensions.Logging.ILogger Log = new Logger(typeof( TimelineTracksMetadataCollection ));

		/// <summary>
		///     イベントリストアタッチメントを追加します。
		/// </summary>
		/// <param name="attachments">添付ファイルのコレクション。</param>
		/// <param name="events">追加するイベントのリスト。</param>
		public static void AddEventListAttachment( BinaryDataCollection attachments, IEnumerable<Tuple<int, double, string>> events )
		{
			// A null list adds no attachment at all, while an empty list still produces an
			// attachment holding only the 8-byte header with a size of 8 and a count of 0.
			if ( events == null )
			{
				return;
			}

			// The record layout written below is an int record size, a double (Item2), an int
			// (Item1), an int label size, then the UTF-8 label bytes and a zero terminator.
			var data = new BinaryData();
			data.Name = "EventList";
			data.DataFormat = "CZEVL";
			using ( var memoryStream = new MemoryStream() )
			{
				var writer = new BinaryWriter(memoryStream);
				byte[] labelBytes = null;
				int labelSize = 0;
				int itemData = 0;
				// Both header ints are placeholders, because size and count are only known after
				// all records are written; they are overwritten at the end.
				writer.Write(itemData); // total size
				writer.Write(itemData); // number of records
				int itemCount = 0;
				foreach ( var item in events )
				{
					// A non-empty label takes its UTF-8 length plus one for the terminating zero
					// byte, so "ab" gives a label size of 3; an empty or null label writes no
					// bytes and a size of 0.
					if ( !string.IsNullOrEmpty(item.Item3) )
					{
						labelBytes = Encoding.UTF8.GetBytes(item.Item3);
						labelSize = labelBytes.Length + 1;
					}
					else
					{
						labelBytes = null;
						labelSize = 0;
					}

					// 20 is the fixed part of a record (4 + 8 + 4 + 4 bytes), including the size
					// field itself, so a record labeled "ab" is 23 bytes long.
					var recordSize = 20 + labelSize;
					writer.Write(recordSize);
					writer.Write(item.Item2);
					writer.Write(item.Item1);
					writer.Write(labelSize);
					if ( labelBytes != null )
					{
						writer.Write(labelBytes);
						writer.Write(( byte ) 0);
					}

					itemCount++;
				}

				// The stream position after the last record is the full byte length including the
				// header; one "ab" record gives 8 + 23 = 31. The writer then seeks back to patch
				// the header.
				var size = ( int ) writer.BaseStream.Position;
				writer.Seek(0, SeekOrigin.Begin);
				writer.Write(size);
				writer.Write(itemCount);
				writer.Flush();
				// The stream is rewound so that SetData reads the attachment from its first byte
				// rather than from the end.
				memoryStream.Seek(0, SeekOrigin.Begin);
				data.SetData(memoryStream);
			}

			attachments.AddIfAttachmentNameDoesNotExist(data);
		}

		/// <summary>
		///     イベントリストの添付ファイルが存在する場合は新しいアイテムを配列の末尾に追加、なければ新しく作成する
		/// </summary>
		/// <param name="attachments">添付ファイルのコレクション。</param>
		/// <param name="events">追加するイベントのリスト。</param>
		public static void UpdateEventListAttachment( BinaryDataCollection attachments, IList<Tuple<int, double, string>> events )
		{
			// The update keeps the existing attachment's bytes and appends the new records after
			// them, so earlier records keep their order and come first.
			if ( events == null )
			{
				return;
			}

			var eventBlock = attachments.Find("EventList");
			// With no existing "EventList" attachment, this is the same as a fresh add, including
			// the header-only case for an empty list.
			if ( eventBlock == null )
			{
				AddEventListAttachment(attachments, events);
				return;
			}

			// An empty list leaves an existing attachment untouched rather than rewriting it.
			if ( events.Count == 0 )
			{
				return;
			}

			// The old block is removed before the merged one is added, so the name check when
			// adding finds no entry with the same name.
			attachments.Remove(eventBlock);
			var data = new BinaryData();
			data.Name = "EventList";
			data.DataFormat = "CZEVL";
			// The record count stored in the existing block is read here, before its bytes are
			// copied, and is added to the number of new records when the header is rewritten.
			int itemCount = eventBlock.ReadInt32(1);
			using ( var memoryStream = new MemoryStream() )
			{
				eventBlock.WriteToStream(memoryStream);
				using ( var writer = new BinaryWriter(memoryStream) )
				{
					// Seeking to the end makes the new records follow the copied old ones instead
					// of overwriting them.
					writer.Seek(0, SeekOrigin.End);
					byte[] labelBytes = null;
					int labelSize = 0;
					var itemCountFromHere = 0;
					foreach ( var item in events )
					{
						if ( !string.IsNullOrEmpty(item.Item3) )
						{
							labelBytes = Encoding.UTF8.GetBytes(item.Item3);
							labelSize = labelBytes.Length + 1;
						}
						else
						{
							labelBytes = null;
							labelSize = 0;
						}

						var recordSize = 20 + labelSize;
						writer.Write(recordSize);
						writer.Write(item.Item2);
						writer.Write(item.Item1);
						writer.Write(labelSize);
						if ( labelBytes != null )
						{
							writer.Write(labelBytes);
							writer.Write(( byte ) 0);
						}

						itemCountFromHere++;
					}

					// The position now covers old and new bytes, so the header's size and count
					// describe the merged list; 2 old records plus 3 new ones give a count of 5.
					var size = ( int ) writer.BaseStream.Position;
					writer.Seek(0, SeekOrigin.Begin);
					writer.Write(size);
					writer.Write(itemCountFromHere + itemCount);
					writer.Flush();
					memoryStream.Seek(0, SeekOrigin.Begin);
					data.SetData(memoryStream);
				}
			}

			attachments.AddIfAttachmentNameDoesNotExist(data);
		}

		/// <summary>
		///     IDで指定された Timeline track を返す。 指定された track がなければ新規に作成する
		/// </summary>
		/// <param name="id">find track id</param>
		/// <returns>TimelineTrackMetadata</returns>
		public TimelineTrackMetadata Open( string id )
		{
			// The candidate track is built before the lock but is added only when no track has
			// this id; otherwise it is discarded and the existing track is returned.
			var result = new TimelineTrackMetadata();
			result.Id = id;
			// Searching and adding under one lock means two concurrent Open calls with the same id
			// made through this method cannot both add a track.
			lock (this)
			{
				foreach ( var track in this )
				{
					if ( track.Id == id )
					{
						return track;
					}
				}

				Add(result);
			}

			return result;
		}

		/// <summary>
		///     IDで指定された Timeline track を返す。なければnullを返す
		/// </summary>
		/// <param name="id">find track id</param>
		/// <returns>TimelineTrackMetadata</returns>
		public TimelineTrackMetadata Find( string id )
		{
			// Ids are compared with string equality, and the first matching track in collection
			// order is returned.
			lock (this)
			{
				foreach ( var track in this )
				{
					if ( track.Id == id )
					{
						return track;
					}
				}
			}

			return null;
		}

		/// <summary>
		///     TimelineTracksMetadataCollectionと同じデータを持つ別の TimelineTracksMetadataCollection を返す。
		/// </summary>
		/// <returns>Timeline tracks metadata collection</returns>
		public TimelineTracksMetadataCollection Clone()
		{
			// Each track is copied through its own Clone, so the new collection holds none of this
			// collection's track instances.
			var result = new TimelineTracksMetadataCollection();
			lock (this)
			{
				foreach ( var track in this )
				{
					result.Add(track.Clone());
				}
			}

			return result;
		}

		/// <summary>
		///     LoadFromXml
		/// </summary>
		/// <param name="st">XML storage</param>
		public void LoadFromXml( IXStorage st )
		{
			lock (this)
			{
				// Existing tracks are cleared first, so loading replaces the contents rather than
				// merging; tracks are added in the order of their XML elements.
				Clear();

				// Load from Tracks XStorage
				foreach ( var track in st.GetElements("TimelineTrack") )
				{
					var trackInfo = new TimelineTrackMetadata();
					trackInfo.LoadFromXml(track);
					Add(trackInfo);
				}
			}
		}

		/// <summary>
		///     SaveToXml
		/// </summary>
		/// <param name="st">XML storage</param>
		public void SaveToXml( IXStorage st )
		{
			// Removing all child nodes first keeps a repeated save into the same storage from
			// duplicating "TimelineTrack" elements.
			lock (this)
			{
				// At first, remove all nodes
				st.RemoveNodes();

				// Save to Tracks XStorage
				foreach ( var track in this )
				{
					st.SaveAddElementData("TimelineTrack", track);
				}
			}
		}

		/// <summary>
		///     Get Valid Event Information
		/// </summary>
		/// <param name="time">Target time</param>
		/// <param name="path">EventInformation path</param>
		/// <returns>Event value</returns>
		public object GetValidEventInformation( DateTime time, string path )
		{
			// path has at least two parts
			var array = path.Split('/');
			// Paths with fewer than three segments find nothing. For
			// "Root/LinkamRecording/Temperature", thePath becomes "LinkamRecording/Temperature"
			// and trackName becomes "LinkamRecording".
			if ( array.Length > 2 )
			{
				// Not including Track Name
				var thePath = path.Substring(array[0].Length + 1);
				var trackName = array[1];
				lock (this)
				{
					foreach ( var track in this )
					{
						// The match on track name is a substring test, so several tracks can
						// match; the first one that yields a value decides the result.
						if ( track.Name.Contains(trackName) && track.HasTimelineElements )
						{
							// Elements are walked from last to first, so the latest element at or
							// before the requested time is found first.
							for ( var i = track.TimelineElements.Count - 1; i >= 0; i-- )
							{
								var element = track.TimelineElements[i];
								var zeroTimelineElement = track.TimelineElements[0];
								// Element times are converted to local time before the comparison,
								// so the time argument is compared as a local time.
								var timeOfElement = element.Time.ToLocalTime();
								var zeroTime = zeroTimelineElement.Time.ToLocalTime();
								if ( Log.IsTraceEnabled() )
								{
									Log.Trace("GetValidEventInformation(): timelineElement: " + element.Time.ToString() + "; timeOfElement: " + timeOfElement.ToString());
									Log.Trace("GetValidEventInformation(): timelineElementZero: " + zeroTimelineElement.Time.ToString() + "; timeOfElementZero: " + zeroTime.ToString());
								}

								// An exact time match returns the value, with doubles rounded to
								// one decimal. A null, NaN or empty value falls through to earlier
								// elements.
								if ( DateTime.Compare(timeOfElement, time) == 0 &&
										element.HasEventInformation )
								{
									var finalData = ImageMetadataAccessor.GetDataRecursively(element.EventInformation, thePath);
									if ( finalData == null || ( finalData is double && double.IsNaN(( double ) finalData) ) || ( finalData is string && string.IsNullOrEmpty(( string ) finalData) ) )
									{
										continue;
									}
									else
									{
										if (finalData is double)
										{
											double data = Math.Round((double) finalData, 1);
											return data;
										}
										return finalData;
									}
								}
								else if ( DateTime.Compare(timeOfElement, time) < 0 && element.HasEventInformation )
								{
									var finalData = ImageMetadataAccessor.GetDataRecursively(element.EventInformation, thePath);
									// Interpolation needs a following element, so the last element
									// never interpolates and returns its own value instead.
									if ( i < track.TimelineElements.Count - 1 )
									{
										if ( thePath.Equals("LinkamRecording/Temperature") || thePath.Equals("LinkamRecording/Pressure") )
										{
											TimelineElementMetadata nextElement = track.TimelineElements[i + 1];
											TimeSpan spaceElementTime = nextElement.Time - element.Time;
											// The gap between the two elements uses their stored
											// times, while the wanted offset uses the
											// local-converted time of this element.
											TimeSpan spaceWantedTime = time - element.Time.ToLocalTime();
											var nextElementData = ImageMetadataAccessor.GetDataRecursively(nextElement.EventInformation, thePath);
											if ( finalData == null || nextElementData == null )
											{
												continue;
											}

											// Both values are cast to double, so these two paths
											// are expected to hold doubles. For example, 20.0 at
											// this element and 30.0 one second later give a slope
											// of 0.01 per ms, and 250 ms after this element the
											// result is 22.5.
											double fDataAdd = ( ( double ) nextElementData - ( double ) finalData ) / ( spaceElementTime.TotalMilliseconds );
											double outputResult = ( double ) finalData + (fDataAdd * spaceWantedTime.TotalMilliseconds);
											outputResult = Math.Round(outputResult, 1);
											return outputResult;
										}
									}

									if ((finalData == null)
										|| ((finalData is double) && double.IsNaN((double) finalData))
										|| ((finalData is string) && string.IsNullOrEmpty((string) finalData)))
									{
										continue;
									}
									// Unlike the exact-match case, a value returned here is not
									// rounded.
									return finalData;
								}
								else if( i == 0 )
								{
									// In case at single tracktime to fail.
									if ( thePath.Equals("LinkamRecording/Temperature") || thePath.Equals("LinkamRecording/Pressure") )
									{
											// This is reached at the first element when no earlier
											// element has answered, for example when the requested
											// time is before the first element. The line through
											// the first two elements is then extended backwards.
											TimelineElementMetadata zeroFirstElement = track.TimelineElements[0];
											var zeroFirstElementData = ImageMetadataAccessor.GetDataRecursively(zeroFirstElement.EventInformation, thePath);
											if (track.TimelineElements.Count > 1)
											{
												TimelineElementMetadata zrroSecondElemet = track.TimelineElements [1];
												var zeroSecondData = ImageMetadataAccessor.GetDataRecursively (zrroSecondElemet.EventInformation, thePath);
												TimeSpan spaceElementTime = zrroSecondElemet.Time.Subtract (zeroFirstElement.Time);
												TimeSpan spaceWantedTime = time - zeroFirstElement.Time.ToLocalTime ();

												// Negating both the step and the offset cancels out,
												// so the slope equals the forward one. With 20.0 at
												// the first element and 30.0 one second later, 500
												// ms before the first element gives 20 + 0.01 ×
												// (−500) = 15.0.
												double fDataSubtract = ((double)zeroSecondData - (double)zeroFirstElementData) / (-spaceElementTime.TotalMilliseconds);  
												double outputResult = (double)zeroFirstElementData + (fDataSubtract * (-spaceWantedTime.TotalMilliseconds));
												outputResult = Math.Round(outputResult, 1);
												return outputResult;
											}
											else
											{
												// With a single element, its value is returned as
												// stored, without rounding and possibly null.
												return zeroFirstElementData;
											}
									}
								}
							}
						}
					}
				}
			}

			// Nothing found yields string.Empty rather than null, for every overload.
			return string.Empty;
		}

		/// <summary>
		///     Get Valid Event Information
		/// </summary>
		/// <param name="timeSpanToSearch">The Timespan</param>
		/// <param name="path">EventInformation path</param>
		/// <returns>Event value</returns>
		public object GetValidEventInformation( TimeSpan timeSpanToSearch, string path )
		{
			// path has at least two parts
			var array = path.Split('/');
			// The path is split the same way as in the DateTime overload. Here only the Linkam
			// temperature and pressure paths can produce a value, and any other path ends at
			// string.Empty.
			if ( array.Length > 2 )
			{
				// Not including Track Name
				var thePath = path.Substring(array[0].Length + 1);
				var trackName = array[1];
				lock (this)
				{
					foreach ( var track in this )
					{
						if ( track.Name.Contains(trackName) && track.HasTimelineElements )
						{
							// Elements are walked forward, and each element's offset is measured
							// from the first element's time, so the first element sits at offset
							// zero.
							for ( var i = 0; i < track.TimelineElements.Count; i++ )
							{
								var element = track.TimelineElements[i];
								var zeroTimelineElement = track.TimelineElements[0];
								var timeOfElement = element.Time - zeroTimelineElement.Time;

								if ( element.HasEventInformation )
								{
									if ( thePath.Equals("LinkamRecording/Temperature") || thePath.Equals("LinkamRecording/Pressure") )
									{
										var finalData = ImageMetadataAccessor.GetDataRecursively(element.EventInformation, thePath);
										if ( finalData != null )
										{
											// The first element lying past the requested span
											// interpolates between itself and its predecessor. For
											// example, 10.0 at 2 s and 14.0 at 4 s give 12.0 for a
											// span of 3 s. A negative span interpolates between
											// elements 0 and 1, which extends the line backwards.
											if ( timeSpanToSearch < timeOfElement && i > 0 )
											{
												double fData = double.NaN;
												// Values go through ToString and TryParse, so
												// numeric strings work here as well as doubles; an
												// unparsable value skips to the next element.
												if( !this.ParseDoubleValue(finalData, out fData) )
												{
													continue;
												}

												TimelineElementMetadata previousElement = track.TimelineElements[i - 1];
												TimeSpan spaceElementTime = element.Time - previousElement.Time;
												TimeSpan previousElementTimeSpan = previousElement.Time - zeroTimelineElement.Time;
												TimeSpan spaceWantedTime = timeSpanToSearch - previousElementTimeSpan;
												var previousElementData = ImageMetadataAccessor.GetDataRecursively(previousElement.EventInformation, thePath);
												double previousData = double.NaN;
												if( !this.ParseDoubleValue(previousElementData, out previousData) )
												{
													continue;
												}

												var fDataAdd = (fData - previousData) / (spaceElementTime.TotalMilliseconds);
												double outputResult = previousData + (fDataAdd * spaceWantedTime.TotalMilliseconds);
												outputResult = Math.Round(outputResult, 1);
												return outputResult;
											}
											else if ( timeSpanToSearch == timeOfElement )
											{
												if ((finalData is double && double.IsNaN((double)finalData))
													|| (finalData is string && string.IsNullOrEmpty((string)finalData)))
												{
													continue;
												}
												else
												{
													if (finalData is double)
													{
														double data = Math.Round((double) finalData, 1);
														return data;
													}
													return finalData;
												}
											}
											else if ( i == track.TimelineElements.Count - 1 )
											{
												if ( !( finalData is double && double.IsNaN(( double ) finalData) ) && !(finalData is string && string.IsNullOrEmpty(( string ) finalData)) )
												{
													if (finalData is double)
													{
														double data = Math.Round((double) finalData, 1);
														return data;
													}
													return finalData;
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}

			return string.Empty;
		}

        /// <summary>
        /// Gets the valid event information by the given image subset bounds and the specifed path.
        /// </summary>
        /// <param name="bounds">The bounds.</param>
        /// <param name="path">The path.</param>
        /// <returns>
        /// If nothing found, it is string.Empty.
        /// Otherwise it is the valid value.
        /// </returns>
        public object GetValidEventInformation(SubsetBounds bounds, string path)
        {
            // path has at least two parts
            string[] array = path.Split('/');
            if (array.Length > 2)
            {
                // Not including Track Name
                string thePath = path.Substring(array[0].Length + 1);
                string trackName = array[1];
                lock (this)
                {
                    foreach (TimelineTrackMetadata track in this)
                    {
                        // Unlike the time-based overloads, this overload also skips tracks with a
                        // null name.
                        if (track.Name != null && track.Name.Contains(trackName) && track.HasTimelineElements)
                        {
                            // Elements are walked from last to first, and the first element for
                            // which its bounds' GetIsIncluded(bounds) holds and that has a
                            // non-empty value wins; the value is returned unrounded.
                            for (int i = track.TimelineElements.Count - 1; i >= 0; i--)
                            {
                                TimelineElementMetadata element = track.TimelineElements[i];
                                if (element.Bounds.GetIsIncluded(bounds) && element.HasEventInformation)
                                {
                                    // Only an explicit false disables an element; a null
                                    // IsEnabledForAnnotations counts as enabled. The same rule
                                    // applies in the Collect methods below.
                                    if (element.IsEnabledForAnnotations.HasValue && !element.IsEnabledForAnnotations.Value)
                                    {
                                        continue;
                                    }

                                    object value = ImageMetadataAccessor.GetDataRecursively(element.EventInformation, thePath);
                                    if (value != null && !(value is double && double.IsNaN((double)value)) && !(value is string && string.IsNullOrEmpty((string)value)))
                                    {
                                        return value;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Collects all events.
        /// </summary>
        /// <param name="excludeEventTypes">The exclude event types.</param>
        /// <returns>The list of all events and the timeline elements</returns>
        public List<KeyValuePair<EventMetadataBase, TimelineElementMetadata>> CollectAllEvents(HashSet<Type> excludeEventTypes)
            {
            // A null exclusion set is treated as empty, so every event is collected.
            if (excludeEventTypes == null)
                {
                excludeEventTypes = new HashSet<Type>();
                }

            List<KeyValuePair<EventMetadataBase, TimelineElementMetadata>> result = new List<KeyValuePair<EventMetadataBase, TimelineElementMetadata>>();
            lock (this)
                {
                foreach (TimelineTrackMetadata track in this)
                    {
                    foreach (TimelineElementMetadata element in track.TimelineElements)
                        {
                        if (element.IsEnabledForAnnotations.HasValue && !element.IsEnabledForAnnotations.Value)
                            {
                            continue;
                            }

                        // Each event of an element becomes its own pair with that element, so an
                        // element carrying several events appears several times. Pairs follow
                        // track order, then element order.
                        List<EventMetadataBase> list = element.EventInformation.GetAllEventData();
                        foreach (EventMetadataBase metadata in list)
                            {
                            Type type = metadata.GetType();
                            // Exclusion compares exact runtime types, so excluding
                            // BleachingEventMetadata does not exclude
                            // BleachingEventMetadataLegacy, which derives from it.
                            if (!excludeEventTypes.Contains(type))
                                {
                                result.Add(new KeyValuePair<EventMetadataBase, TimelineElementMetadata>(metadata, element));
                                }
                            }
                        }
                    }
                }

            return result;
            }

        /// <summary>
        /// Collects the events at the time index.
        /// </summary>
        /// <param name="excludeEventTypes">The exclude event types.</param>
        /// <param name="timeIndex">Index of the time.</param>
        /// <returns>The list of events and the time line elements.</returns>
        public List<KeyValuePair<EventMetadataBase, TimelineElementMetadata>> CollectEventsAtTimeIndex(HashSet<Type> excludeEventTypes, int timeIndex)
            {
            if (excludeEventTypes == null)
                {
                excludeEventTypes = new HashSet<Type>();
                }

            List<KeyValuePair<EventMetadataBase, TimelineElementMetadata>> result = new List<KeyValuePair<EventMetadataBase, TimelineElementMetadata>>();
            lock (this)
                {
                foreach (TimelineTrackMetadata track in this)
                    {
                    foreach (TimelineElementMetadata element in track.TimelineElements)
                        {
                        if (element.IsEnabledForAnnotations.HasValue && !element.IsEnabledForAnnotations.Value)
                            {
                            continue;
                            }

                        List<EventMetadataBase> list = element.EventInformation.GetAllEventData();
                        foreach (EventMetadataBase metadata in list)
                            {
                            Type type = metadata.GetType();
                            // Only elements whose bounds start at the given time index contribute;
                            // the same test is repeated for every event of an element.
                            if (element.Bounds.StartT == timeIndex)
                                {
                                if (!excludeEventTypes.Contains(type))
                                    {
                                    result.Add(new KeyValuePair<EventMetadataBase, TimelineElementMetadata>(metadata, element));
                                    }
                                }
                            }
                        }
                    }
                }

            return result;
            }

        /// <summary>
        /// Collects the events at the time index and scene index.
        /// </summary>
        /// <param name="excludeEventTypes">The exclude event types.</param>
        /// <param name="timeIndex">The time index.</param>
        /// <param name="sceneIndex">The scene index.</param>
        /// <returns>The list of events and the timeline elements.</returns>
        public List<KeyValuePair<EventMetadataBase, TimelineElementMetadata>> CollectEventsAtTimeAndSceneIndex(HashSet<Type> excludeEventTypes, int timeIndex, int sceneIndex)
            {
            if (excludeEventTypes == null)
                {
                excludeEventTypes = new HashSet<Type>();
                }

            List<KeyValuePair<EventMetadataBase, TimelineElementMetadata>> result = new List<KeyValuePair<EventMetadataBase, TimelineElementMetadata>>();
            lock (this)
                {
                foreach (TimelineTrackMetadata track in this)
                    {
                    foreach (TimelineElementMetadata element in track.TimelineElements)
                        {
                        if (element.IsEnabledForAnnotations.HasValue && !element.IsEnabledForAnnotations.Value)
                            {
                            continue;
                            }

                        List<EventMetadataBase> list = element.EventInformation.GetAllEventData();
                        foreach (EventMetadataBase metadata in list)
                            {
                            Type type = metadata.GetType();
                            // Both the start time index and the start scene index of the element's
                            // bounds must equal the given values.
                            if (element.Bounds.StartT == timeIndex && element.Bounds.StartS == sceneIndex)
                                {
                                if (!excludeEventTypes.Contains(type))
                                    {
                                    result.Add(new KeyValuePair<EventMetadataBase, TimelineElementMetadata>(metadata, element));
                                    }
                                }
                            }
                        }
                    }
                }

            return result;
            }

        /// <summary>
        /// Checks all timeline track metadatas.
        /// </summary>
        /// <param name="checker">The checker.</param>
        public void CheckAllTimelineTrackMetadata(Func<TimelineTrackMetadata, bool> checker)
            {
            // The checker runs while the lock is held, so other threads calling these methods wait
            // until it finishes. Returning false stops the walk at that track.
            lock (this)
                {
                foreach (TimelineTrackMetadata track in this)
                    {
                    if (!checker(track))
                        {
                        break;
                        }
                    }
                }
            }
        
		private bool ParseDoubleValue(object input, out double output)
		{
			if (input == null)
			{
				output = double.NaN;
				return false;
			}

			// Conversion goes through the value's string form and double.TryParse with the current
			// culture's number format; null yields NaN and false.
			return double.TryParse(input.ToString(), out output);
		}
	}
}
