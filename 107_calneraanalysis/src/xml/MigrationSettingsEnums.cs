namespace calnera.analysis.xml
{
    /// <summary>
    /// Unit of the blob finder's size in pipelines before 3.2 (stored as its number, "Type" 0 is the diameter).
    /// </summary>
    internal enum BlobDiameterType
    {
        Diameter = 0,
        Area = 1,
        Volume = 2
    }

    /// <summary>
    /// Set operation of the object math modifier as its settings store it by number; Union is the
    /// merge of ObjectMathModification.
    /// </summary>
    internal enum ModificationType
    {
        Subtract = 0,
        Intersect = 1,
        Union = 2
    }
}
