namespace calnera.browser.interop
{
    public partial struct Vector3
    {
        /// <summary>True for the zero vector, the value of a position not set.</summary>
        public bool IsEmpty => X == 0 && Y == 0 && Z == 0;
    }
}
