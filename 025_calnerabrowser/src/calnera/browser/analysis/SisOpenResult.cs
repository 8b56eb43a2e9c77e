namespace calnera.browser
{
    /// <summary>How opening an image document went.</summary>
    public struct SisOpenResult
    {
        public enum OpenStatus
        {
            OK,
            TEMPORARY,
            NO_LICENSE,
            ERROR
        }

        public static readonly SisOpenResult OK = new SisOpenResult { Status = OpenStatus.OK };

        public OpenStatus Status { get; set; }

        /// <summary>The image core's error code; 0 unless Status is ERROR.</summary>
        public int ErrorCode { get; set; }

        public string Message { get; set; }

        public string Details { get; set; }
    }
}
