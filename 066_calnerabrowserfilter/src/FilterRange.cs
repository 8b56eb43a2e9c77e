   /*
    * Holds one filter request: the document and scope, inclusive first and last indices for
    * frames, planes and channels, and a 2D rectangle. A new range covers frame 0, plane 0, every
    * channel and the scope's full 2D bounds; callers then adjust the indices through the setters.
    * Each count is derived as last minus first plus one, and nothing keeps last at or above first,
    * so an inverted range yields a count of zero or less. CreateFilterRegion turns the range into
    * a region for one plane and frame, and Copy produces an independent range over the same
    * document and scope.
    */
   using System;
   using System.Drawing;

   using calnera.ImageAbstraction;

   namespace calnera.browser.filter
   {
      /// <summary>
      /// Encapsulates the range of data to process on the GPU.
      /// </summary>
      internal class FilterRange
      {
         #region Member Variables

         /// <summary>
         /// The document the scope belongs to.
         /// </summary>
         private Document m_document;

         /// <summary>
         /// The scope/data to work on.
         /// </summary>
         private IImage5D m_scope;

         /// <summary>
         /// Frame, plane and channel limits are inclusive indices, 0-based like the scope's own.
         /// </summary>
         private int m_firstFrame;

         private int m_lastFrame;

         private int m_firstPlane;

         private int m_lastPlane;

         private int m_firstChannel;

         private int m_lastChannel;

         private System.Drawing.Rectangle m_bounds;

         #endregion Member Variables
         #region Constructor

         /// <summary>
         /// The scope must not be null because its Bounds are read here. Channels default to 0
         /// through SizeC - 1, so SizeC 3 gives 0..2 and ChannelCount 3, while SizeC 0 gives
         /// LastChannel -1 and ChannelCount 0.
         /// </summary>
         public FilterRange(Document document, IImage5D scope)
         {
            m_document = document;
            m_scope = scope;
            m_firstFrame = 0;
            m_lastFrame = 0;
            m_firstPlane = 0;
            m_lastPlane = 0;
            m_bounds = m_scope.Bounds.Bounds2D;
            m_firstChannel = 0;
            m_lastChannel = m_scope.Bounds.SizeC - 1;
            GC.KeepAlive(this);
         }

         #endregion

         #region Properties

         public Document Document
         {
            get
            {
               return m_document;
            }
         }

         public IImage5D Scope
         {
            get
            {
               return m_scope;
            }
         }

         public int FirstPlane
         {
            get
            {
               return m_firstPlane;
            }
            set
            {
               m_firstPlane = value;
            }
         }

         public int LastPlane
         {
            get
            {
               return m_lastPlane;
            }
            set
            {
               m_lastPlane = value;
            }
         }

         /// <summary>
         /// Example: FirstPlane 2 and LastPlane 5 give 4 planes.
         /// </summary>
         public int PlaneCount
         {
            get
            {
               return m_lastPlane - m_firstPlane + 1;
            }
         }

         public int FirstFrame
         {
            get
            {
               return m_firstFrame;
            }
            set
            {
               m_firstFrame = value;
            }
         }

         public int LastFrame
         {
            get
            {
               return m_lastFrame;
            }
            set
            {
               m_lastFrame = value;
            }
         }

         public int FrameCount
         {
            get
            {
               return m_lastFrame - m_firstFrame + 1;
            }
         }

         public int FirstChannel
         {
            get
            {
               return m_firstChannel;
            }
            set
            {
               m_firstChannel = value;
            }
         }

         public int LastChannel
         {
            get
            {
               return m_lastChannel;
            }
            set
            {
               m_lastChannel = value;
            }
         }

         public int ChannelCount
         {
            get
            {
               return m_lastChannel - m_firstChannel + 1;
            }
         }

         /// <summary>
         /// Rectangle is a struct, so the getter hands out a copy and changing it does not affect
         /// this range until it is assigned back.
         /// </summary>
         public System.Drawing.Rectangle Bounds
         {
            get
            {
               return m_bounds;
            }
            set
            {
               m_bounds = value;
            }
         }

         #endregion

         /// <summary>
         /// Creates a new filter region object for the given plane (=z-index) and the given frame.
         /// </summary>
         /// <param name="plane">the z-index.</param>
         /// <param name="frame">The frame index.</param>
         /// <returns>A filter region instance.</returns>
         public FilterRegion CreateFilterRegion(int plane, int frame)
         {
            // The plane and frame arguments are not checked against this range's limits, while the
            // channel span and rectangle always come from the current settings.
            Rectangle region = m_bounds;
            Range channels = new Range(m_firstChannel, m_lastChannel);

            return new FilterRegion(m_document,
                                    m_scope,
                                    plane,
                                    frame,
                                    region,
                                    channels);
         }


         /// <summary>
         /// The constructor resets the limits to their defaults, so each limit is then overwritten.
         /// The bounds are copied by value, while document and scope are the same object
         /// references.
         /// </summary>
         public FilterRange Copy()
         {
            FilterRange ret = new FilterRange(m_document, m_scope);
            ret.m_firstFrame = m_firstFrame;
            ret.m_lastFrame = m_lastFrame;
            ret.m_firstPlane = m_firstPlane;
            ret.m_lastPlane = m_lastPlane;
            ret.m_firstChannel = m_firstChannel;
            ret.m_lastChannel = m_lastChannel;
            Rectangle bounds = m_bounds;
            ret.m_bounds = bounds;
            GC.KeepAlive(this);
            return ret;
         }
      }
   }
