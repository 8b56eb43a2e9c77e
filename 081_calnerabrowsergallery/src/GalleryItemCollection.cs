/*
 * An abstract collection of gallery item references that offers browsing through a count and
 * first/last lookups, plus enumeration in which the cursor lives in the collection itself. The
 * nested Enumerator holds no position of its own and forwards MoveNext, Current and Reset to the
 * protected getCurrent, moveNext and reset. Because of this, every enumerator over one collection
 * shares a single cursor, and creating a new enumerator rewinds it. The generic and the
 * non-generic GetEnumerator both hand out this same Enumerator type.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace calnera.browser.gallery
{
    public abstract class GalleryItemCollection : IEnumerable<GalleryItemReference>
    {
        //***********************************************
        #region --- support for browsing ---
        //***********************************************

        public abstract int getItemCount();

        public abstract GalleryItemReference getFirstItem();

        public abstract GalleryItemReference getLastItem();

        //***********************************************
        #endregion
        //***********************************************


        //***********************************************
        #region --- private support for enumeration ---
        //***********************************************

        protected abstract GalleryItemReference getCurrent();

        /// <summary>
        /// Advances the collection's shared cursor and returns false when there is no further item.
        /// </summary>
        protected abstract bool moveNext();

        protected abstract void reset();

        //***********************************************
        #endregion
        //***********************************************


        public virtual IEnumerator<GalleryItemReference> GetEnumerator()
        {
            // The Enumerator constructor calls Reset, so starting a foreach rewinds the cursor
            // that any enumeration already under way over this collection is also using.
            return new Enumerator(this);
        }


        public virtual IEnumerator GetEnumerator_NG()
        {
            return new Enumerator(this);
        }

        #region "IEnumerable Support"

        /// <summary>
        /// The non-generic interface goes through GetEnumerator_NG, so an override of that method
        /// decides what a non-generic foreach receives.
        /// </summary>
        IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            var ret = this.GetEnumerator_NG();
            return ret;
        }

        #endregion

        public class Enumerator : IEnumerator<GalleryItemReference>
        {
            /// <summary>
            /// The only state the enumerator keeps; the position itself is held by this collection.
            /// </summary>
            private GalleryItemCollection galleryItemCollection;

            //***********************************************
            #region --- support for enumeration ---
            //***********************************************
            public Enumerator(GalleryItemCollection g)
            {
                galleryItemCollection = g;
                // Rewinds the cursor so enumeration starts from wherever the subclass's reset puts
                // it.
                Reset();
            }


            public virtual GalleryItemReference Current
            {
                get
                {
                    // The reference is rebuilt from the collection on each read, so it reflects
                    // the collection's contents at that moment.
                    GalleryItemReference result = galleryItemCollection.getCurrent();
                    // Keeps this enumerator reachable until the forwarded call has returned.
                    GC.KeepAlive(this);
                    return result;
                }
            }


            public virtual bool MoveNext()
            {
                bool result = galleryItemCollection.moveNext();
                GC.KeepAlive(this);
                return result;
            }


            public virtual void Reset()
            {
                galleryItemCollection.reset();
                GC.KeepAlive(this);
            }
            //***********************************************
            #endregion
            //***********************************************


            #region "IEnumerator Support"
            object IEnumerator.Current
            {
                get { return Current; }
            }
            #endregion


            //***********************************************
            #region --- support for IDisposable pattern ---
            //***********************************************
            protected virtual void Dispose(bool disposing)
            {
            }


            #region IDisposable Support
            /// <summary>
            /// Dispose(bool) is empty here, so disposing does not rewind the shared cursor; it
            /// stays where enumeration stopped.
            /// </summary>
            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
                GC.KeepAlive(this);
            }
            #endregion
            //***********************************************
            #endregion
            //***********************************************
        }
    }
}
