/*
 * Records how far a log file has been read and uploaded, and when it was last uploaded, with value
 * equality over all three fields. LogHistoryManager keeps one per log path.
 */
using System;

namespace Zenlelio.PA.TWX.Shared
{
    public class LastFileState
    {
        public long LastFileReadPosition { get; set; }

        public long LastFileUploadPosition { get; set; }

        public DateTime LastFileUploadDate { get; set; }


        public LastFileState()
        {
            this.LastFileReadPosition = 0;
            this.LastFileUploadPosition = 0;
            // Default upload date, used until an upload is recorded; its DateTimeKind is
            // Unspecified.
            this.LastFileUploadDate = new DateTime(1970, 1, 1, 0, 0, 0);
        }

        public LastFileState(long lastReadPosition)
        {
            this.LastFileReadPosition = lastReadPosition;
            this.LastFileUploadPosition = 0;
            this.LastFileUploadDate = new DateTime(1970, 1, 1, 0, 0, 0);
        }

        public LastFileState(long lastReadPosition, long lastUploadPosition, DateTime lastUploadDate)
        {
            this.LastFileReadPosition = lastReadPosition;
            this.LastFileUploadPosition = lastUploadPosition;
            this.LastFileUploadDate = lastUploadDate;
        }

        public override bool Equals(object obj)
        {
            var isEqual = true;

            if (obj == null) return false;

            // IsInstanceOfType lets obj be this type or a subclass of it, so a.Equals(b) and
            // b.Equals(a) can differ when one side is a subclass.
            if (!this.GetType().IsInstanceOfType(obj)) return false;

            isEqual &= this.LastFileUploadDate.Equals(((LastFileState)obj).LastFileUploadDate);
            isEqual &= this.LastFileReadPosition == (((LastFileState)obj).LastFileReadPosition);
            isEqual &= this.LastFileUploadPosition == (((LastFileState)obj).LastFileUploadPosition);

            return isEqual;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hash = this.LastFileReadPosition.GetHashCode();
                // unchecked lets the multiplications wrap on overflow instead of throwing in
                // checked builds.
                hash = (hash * 397) ^ this.LastFileUploadPosition.GetHashCode();
                hash = (hash * 397) ^ this.LastFileUploadDate.GetHashCode();
                return hash;
            }
        }
    }
}
