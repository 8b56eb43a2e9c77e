   /*
    * Wraps a filter job as an undoable command on one document. execute records the image stack's
    * current revision and schedules the job as blocking. OnJobFinished then records the revision
    * after, marks the command executed and signals operationFinished. undo and redo move the image
    * stack between those two recorded revisions, skipping the stack call when they are equal, and
    * both notify listeners through updateOutputRegion. CreateAuditTrailEntry describes the
    * filtered range with 1-based channel, time point and plane numbers.
    */
   using System;
   using System.Drawing;

   using static calnera.Browser;
   using calnera.browser;
   using calnera.browser.commands;
   using calnera.browser.jobs;
   using calnera.browser.labelprovider;
   using imagecore.interop;

   using DrawingImage = System.Drawing.Image;

   namespace calnera.browser.filter
   {
      /// <summary>
      /// Commands for filtering algorithms.
      /// </summary>
      internal class FilterCommand : AsynchronousCommand
      {
         #region Member Variables

         /// <summary>
         /// Set only in OnJobFinished, so a command whose job never finished can be neither undone
         /// nor executed again.
         /// </summary>
         private bool m_executed;
         /// <summary>
         /// Toggled by a successful undo (true) and a successful redo (false).
         /// </summary>
         private bool m_undone;
         private Document m_document;
         private FilterJob m_job;
         private String m_description;
         private FilterRange m_filterRange;
         /// <summary>
         /// Revision numbers bracketing the job; undo targets m_revisionBefore and redo targets
         /// m_revisionAfter.
         /// </summary>
         private uint m_revisionBefore;
         private uint m_revisionAfter;

         #endregion

         /// <summary>
         /// The filter range must not be null, because its Document is read both for the base
         /// constructor and for m_document.
         /// </summary>
         public FilterCommand(FilterJob job, FilterRange filterRange) : base(filterRange.Document)
         {
            m_job = job;
            m_filterRange = filterRange;
            m_document = filterRange.Document;
         }

         #region AsynchronousCommand Members



      /// <summary>
      /// The revision before is read whenever a document is set, even when the command cannot run. The job runs blocking and
      /// finishes through OnJobFinished, where the revision after is taken.
      /// </summary>
      [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
         public override bool execute()
         {
            if (m_document != null)
            {
               ImageStackPtr imagestack = m_document.TryGetImageStack();
               m_revisionBefore = imagestack.GetCurrentRevision();
            }
            if (canExecute())
            {
               // A new revision is requested only when the document has an image stack, which is
               // the same test that decides undo support.
               m_job.CreateRevision = hasUndoSupport();
               // The handler is attached before scheduling so the finish of a blocking run is not
               // missed; OnJobFinished detaches it again.
               m_job.JobFinished += new JobFinishedEventHandler(OnJobFinished);
               JobManager.schedule(m_job, JobSchedulingFlags.BLOCKING_FLAG);
            }
            GC.KeepAlive(this);
        // Returns true even when canExecute refused and nothing was scheduled.
        return true;
         }

         public override String getDescription()
         {
            return m_description;
         }

      [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
         public override bool canUndo()
         {
            return m_executed && !m_undone;
         }

      [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
         public override bool undo()
         {
            if (m_executed &&
                !m_undone)
            {
               try
               {
                  // Equal revisions mean the job left the stack unchanged, so only the region
                  // refresh and the state flip happen.
                  if (m_revisionBefore == m_revisionAfter)
                  {
                     Microsoft.Extensions.Logging.Log4NetCompatibility.Info(Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(FilterCommand)), "FilterCommand::undo did nothing because execute did not create a new revision.");
                  }
                  else
                  {
                     ImageStackPtr imagestack = m_document.TryGetImageStack();
                     imagestack.Undo(m_revisionBefore);
                  }

                  updateOutputRegion();
                  // State flips only after the stack call succeeded; on an exception the command
                  // keeps its state and undo returns false.
                  m_undone = true;
                  return true;
               }
               catch (Exception ex)
               {
                  Microsoft.Extensions.Logging.Log4NetCompatibility.Error(Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(FilterCommand)), "Exception in FilterCommand.undo", ex);
               }
            }
            GC.KeepAlive(this);
        return false;
         }

      [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
         public override bool redo()
         {
            // Only m_undone is checked; it can become true only through undo, which already
            // required m_executed.
            if (m_undone)
            {
               try
               {
                  if (m_revisionBefore == m_revisionAfter)
                  {
                     Microsoft.Extensions.Logging.Log4NetCompatibility.Info(Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(FilterCommand)), "FilterCommand::redo did nothing because execute did not create a new revision.");
                  }
                  else
                  {
                     ImageStackPtr imagestack = m_document.TryGetImageStack();
                     imagestack.Redo(m_revisionAfter);
                  }

                  updateOutputRegion();
                  m_undone = false;
                  return true;
               }
               catch (Exception ex)
               {
                  Microsoft.Extensions.Logging.Log4NetCompatibility.Error(Microsoft.Extensions.Logging.LogManager.GetLogger(typeof(FilterCommand)), "Exception in FilterCommand.redo", ex);
               }
            }
            GC.KeepAlive(this);
        return false;
         }

      [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
         public override bool canExecute()
         {
            // Once OnJobFinished has set m_executed, this stays false, so a command runs its job
            // at most once.
            return !m_executed && m_document != null && m_job != null;
         }

      [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.I1)]
         public override bool hasUndoSupport()
         {
            Document doc = m_document;
            if (doc != null &&
                doc.TryGetImageStack().NotNull)
               return true;
            GC.KeepAlive(this);
            return false;
         }

         public void setDescription(String description)
         {
            m_description = description;
         }

         #endregion

         /// <summary>
         /// Revision after must be read before operationFinished, so undo and redo see the final
         /// revision. Removing a freshly created delegate works because delegate equality compares
         /// target and method.
         /// </summary>
         public void OnJobFinished(Job job)
         {
            ImageStackPtr imagestack = m_document.TryGetImageStack();
            m_revisionAfter = imagestack.GetCurrentRevision();
            m_executed = true;
            operationFinished();
            job.JobFinished -= new JobFinishedEventHandler(OnJobFinished);
            GC.KeepAlive(this);
         }

         protected override AuditTrailEntry CreateAuditTrailEntry()
         {
            AuditTrailEntry ret = new AuditTrailEntry();

            // Multi-index ranges are written as "first - last", both already shifted to 1-based
            // numbering.
            String RANGE_STRING_FORMAT = "{0} - {1}";
            int index;
            string ch;
            string s;
            string p;
            String ChannelRange, TimeRange, PlaneRange;

            String imageInfo = ScopeLabelProvider.GetLabelUndecorated(m_filterRange.Scope);
            ret.AddProperty(@"Image Set", imageInfo);

            // Example: FirstChannel 0 and LastChannel 2 give ChannelCount 3, recorded as
            // "Channels" = "1 - 3"; a single channel at index 4 is recorded as "Channel" = "5".
            if (m_filterRange.ChannelCount == 1)
            {
               index = m_filterRange.FirstChannel + 1;
               ChannelRange = index.ToString();
               ch = @"Channel";
            }
            else
            {
               int channelStart = m_filterRange.FirstChannel + 1;
               int channelStop = m_filterRange.LastChannel + 1;
               ChannelRange = String.Format(RANGE_STRING_FORMAT, channelStart, channelStop);
               ch = @"Channels";
            }
            ret.AddProperty(ch, ChannelRange);

            if (m_filterRange.FrameCount == 1)
            {
               index = m_filterRange.FirstFrame + 1;
               TimeRange = index.ToString();
               s = @"Time Point";
            }
            else
            {
               int timeStart = m_filterRange.FirstFrame + 1;
               int timeStop = m_filterRange.LastFrame + 1;
               TimeRange = String.Format(RANGE_STRING_FORMAT, timeStart, timeStop);

               s = @"Time Points";
            }
            ret.AddProperty(s, TimeRange);

            if (m_filterRange.PlaneCount == 1)
            {
               index = m_filterRange.FirstPlane + 1;
               PlaneRange = index.ToString();
               p = @"Plane";
            }
            else
            {
               int planeStart = m_filterRange.FirstPlane + 1;
               int planeStop = m_filterRange.LastPlane + 1;
               PlaneRange = String.Format(RANGE_STRING_FORMAT, planeStart, planeStop);

               p = @"Planes";
            }
            ret.AddProperty(p, PlaneRange);
            GC.KeepAlive(this);
        return ret;
         }

         /// <summary>
         /// Fires a region-modified event for the whole scope so views redraw after undo or redo;
         /// it does nothing if the range, its document or its scope is null.
         /// </summary>
         protected void updateOutputRegion()
         {
            FilterRange filterRange = m_filterRange;
            if (filterRange != null)
            {
               Document document = filterRange.Document;
               if (document != null)
               {
                  var scope = filterRange.Scope;
                  if (scope != null)
                     document.fireGlobalRegionModified(scope);
               }
            }
            GC.KeepAlive(this);
         }
      }
   }
